using GalriVio.Client.RevenueCatLibrary.Models;

namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// RevenueCat as the auth library uses it: the SDK set up once, the signed-in user logged in
    /// to it, and the user's offerings and entitlements read through it.
    /// </summary>
    public interface IRevenueCatService
    {
        /// <summary>
        /// The RevenueCat app user id that login made current; null when none is.
        /// </summary>
        string? CurrentAppUserId { get; }

        /// <summary>
        /// True while a login for a user is still being retried in the background.
        /// </summary>
        bool HasPendingLogin { get; }

        Task<bool> InitializeAsync(string apiKey);

        Task<List<OfferingDto>?> GetOfferingsAsync();

        Task<CustomerInfoDto?> GetCustomerInfoAsync();

        Task<CustomerInfoDto?> LoginAsync(string appUserId);

        Task<CustomerInfoDto?> LogoutAsync();
    }
}
