using GalriVio.Client.RevenueCatLibrary.Enums;
using GalriVio.Client.RevenueCatLibrary.Models;

namespace GalriVio.Client.RevenueCatLibrary.Interfaces
{
    /// <summary>
    /// The RevenueCat billing SDK as the app sees it.
    /// </summary>
    public interface IRevenueCatBilling
    {
        /// <summary>
        /// Raised when the SDK reports new customer info (log-in, log-out, restore).
        /// </summary>
        event EventHandler<CustomerInfoDto?> CustomerInfoUpdated;

        bool IsInitialized();

        void Initialize(string apiKey);

        Task<List<OfferingDto>> GetOfferings(bool forceRefresh = false);

        Task<PurchaseResultDto> PurchaseProduct(PackageDto packageToPurchase);

        Task<CustomerInfoDto?> GetCustomerInfo();

        Task<CustomerInfoDto?> RestoreTransactions();

        Task<CustomerInfoDto?> Login(string appUserId);

        Task<CustomerInfoDto?> Logout();

        Task<string?> GetManagementSubscriptionUrl();

        Task<RefundRequestStatus> BeginRefundRequestForActiveEntitlement();
    }
}
