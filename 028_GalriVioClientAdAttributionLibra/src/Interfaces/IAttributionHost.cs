using GalriVio.Client.RevenueCatLibrary.Models;

namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Atıfın uygulamadan okuduğu şeyler: kayıt ve deneme sinyalleri, oturumdaki e-posta ve
/// RevenueCat kimliği.
/// </summary>
public interface IAttributionHost
{
    event Action? NewUserSignedUp;

    event Action? NewUserTrialStarted;

    /// <summary>Null when no user is signed in.</summary>
    string? CurrentUserEmail { get; }

    /// <summary>True while a RevenueCat login is still being retried.</summary>
    bool IsRevenueCatLoginPending { get; }

    string? RevenueCatAppUserId { get; }

    Task<CustomerInfoDto?> GetCustomerInfoAsync();

    Task<List<OfferingDto>> GetOfferingsAsync();
}
