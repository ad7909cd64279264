/*
 * Exposes the auth and RevenueCat services as IAttributionHost by forwarding each member. The
 * sign-up and trial events subscribe directly on the auth service, and the RevenueCat state and
 * queries pass straight through to that service.
 */
using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.RevenueCatLibrary.Models;

namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Services;

/// <summary>
/// Attribution'ın auth + RevenueCat kablolaması.
/// </summary>
internal sealed class AuthAttributionHostAdapter : IAttributionHost
{
    private readonly IAuthService _auth;
    private readonly IRevenueCatService _revenueCat;

    public AuthAttributionHostAdapter(IAuthService auth, IRevenueCatService revenueCat)
    {
        _auth = auth;
        _revenueCat = revenueCat;
    }

    public event Action? NewUserSignedUp
    {
        // Handlers are stored on the auth service itself, so removal needs the same delegate
        // instance, and a handler stays attached for as long as the auth service holds it.
        add => _auth.NewUserSignedUp += value;
        remove => _auth.NewUserSignedUp -= value;
    }

    public event Action? NewUserTrialStarted
    {
        add => _auth.NewUserTrialStarted += value;
        remove => _auth.NewUserTrialStarted -= value;
    }

    public string? CurrentUserEmail => _auth.CurrentUserEmail;

    /// <summary>
    /// After login, MetaAttribution polls this together with RevenueCatAppUserId before it
    /// reapplies attribution.
    /// </summary>
    public bool IsRevenueCatLoginPending => _revenueCat.HasPendingLogin;

    public string? RevenueCatAppUserId => _revenueCat.CurrentAppUserId;

    public Task<CustomerInfoDto?> GetCustomerInfoAsync()
        => _revenueCat.GetCustomerInfoAsync();

    public Task<List<OfferingDto>> GetOfferingsAsync()
        => _revenueCat.GetOfferingsAsync();
}
