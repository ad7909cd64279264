/*
 * Puts the RevenueCat purchases SDK behind IRevenueCatBilling and converts its answers into the
 * library's DTOs. Initialize configures the SDK and stores the instance; every other call goes
 * through Sdk, which throws until then. Offerings and customer info pass through the two ToDto
 * overloads, and the SDK's customer-info updates are raised again as CustomerInfoUpdated carrying
 * a DTO. PurchaseProduct fetches the offerings again to find the SDK package that matches the
 * caller's DTO before buying it.
 */
using GalriVio.Client.RevenueCatLibrary.Enums;
using GalriVio.Client.RevenueCatLibrary.Interfaces;
using GalriVio.Client.RevenueCatLibrary.Models;
using RevenueCat;
using RefundRequestStatus = GalriVio.Client.RevenueCatLibrary.Enums.RefundRequestStatus;

namespace GalriVio.Client.RevenueCatLibrary.Services
{
    /// <summary>
    /// <see cref="IRevenueCatBilling"/> over the RevenueCat purchases SDK: configures it, hands
    /// every call on to it and turns its answers into the library's DTOs.
    /// </summary>
    public class RevenueCatBilling : IRevenueCatBilling
    {
        /// <summary>
        /// Null until Initialize succeeds; IsInitialized and Sdk both test it.
        /// </summary>
        private Purchases? _purchases;

        public event EventHandler<CustomerInfoDto?>? CustomerInfoUpdated;

        public bool IsInitialized() => _purchases is not null;

        /// <summary>
        /// Configures the SDK with the API key. The SDK refuses a blank key by throwing.
        /// </summary>
        public void Initialize(string apiKey)
        {
            var purchases = Purchases.Configure(apiKey);
            // Each SDK update is converted by ToDto and raised again with this instance as sender,
            // so listeners only see DTOs.
            purchases.CustomerInfoUpdated += info => CustomerInfoUpdated?.Invoke(this, ToDto(info));
            // Stored last, so if Configure throws the instance stays uninitialised.
            _purchases = purchases;
        }

        public async Task<List<OfferingDto>> GetOfferings(bool forceRefresh = false)
        {
            // forceRefresh goes straight to the SDK, and the list keeps the SDK's order.
            var offerings = await Sdk.GetOfferingsAsync(forceRefresh).ConfigureAwait(false);
            return offerings.Select(ToDto).ToList();
        }

        public async Task<PurchaseResultDto> PurchaseProduct(PackageDto packageToPurchase)
        {
            ArgumentNullException.ThrowIfNull(packageToPurchase);

            // The SDK buys the package it listed itself, so the DTO is matched back to it.
            var offerings = await Sdk.GetOfferingsAsync(false).ConfigureAwait(false);
            // Both identifiers must match and the first hit across all offerings is taken, so two
            // offerings that each sell a package with the same Identifier are told apart by
            // OfferingIdentifier.
            var package = offerings
                .SelectMany(o => o.AvailablePackages)
                .FirstOrDefault(p => p.Identifier == packageToPurchase.Identifier
                                     && p.OfferingIdentifier == packageToPurchase.OfferingIdentifier);
            // A package that is no longer offered is reported as PurchaseNotAllowed without
            // calling PurchaseAsync.
            if (package is null)
                return new PurchaseResultDto { IsSuccess = false, ErrorStatus = PurchaseErrorStatus.PurchaseNotAllowed };

            var outcome = await Sdk.PurchaseAsync(package).ConfigureAwait(false);
            // Only the SDK's PurchaseNotAllowedError keeps its meaning; every other unfinished
            // outcome becomes UnknownError.
            if (!outcome.IsCompleted)
            {
                return new PurchaseResultDto
                {
                    IsSuccess = false,
                    ErrorStatus = outcome.Error == PurchasesErrorCode.PurchaseNotAllowedError
                        ? PurchaseErrorStatus.PurchaseNotAllowed
                        : PurchaseErrorStatus.UnknownError,
                };
            }

            // A completed outcome is copied into a StoreTransactionDto with its two identifiers
            // and purchase date.
            return new PurchaseResultDto
            {
                IsSuccess = true,
                ErrorStatus = PurchaseErrorStatus.None,
                Transaction = new StoreTransactionDto
                {
                    TransactionIdentifier = outcome.Transaction!.TransactionIdentifier,
                    ProductIdentifier = outcome.Transaction.ProductIdentifier,
                    PurchaseDate = outcome.Transaction.PurchaseDate,
                },
            };
        }

        /// <summary>
        /// These four calls differ only in the SDK method; each result goes through the
        /// CustomerInfo ToDto.
        /// </summary>
        public async Task<CustomerInfoDto?> GetCustomerInfo()
            => ToDto(await Sdk.GetCustomerInfoAsync().ConfigureAwait(false));

        public async Task<CustomerInfoDto?> RestoreTransactions()
            => ToDto(await Sdk.RestorePurchasesAsync().ConfigureAwait(false));

        public async Task<CustomerInfoDto?> Login(string appUserId)
            => ToDto(await Sdk.LogInAsync(appUserId).ConfigureAwait(false));

        public async Task<CustomerInfoDto?> Logout()
            => ToDto(await Sdk.LogOutAsync().ConfigureAwait(false));

        /// <summary>
        /// Fetches customer info again and returns only its management URL, without building a DTO.
        /// </summary>
        public async Task<string?> GetManagementSubscriptionUrl()
            => (await Sdk.GetCustomerInfoAsync().ConfigureAwait(false)).ManagementUrl;

        public async Task<RefundRequestStatus> BeginRefundRequestForActiveEntitlement()
        {
            var status = await Sdk.BeginRefundRequestForActiveEntitlementAsync().ConfigureAwait(false);
            // Success maps to Submitted, UserCancelled to Failed, and any other SDK status to
            // Error.
            return status switch
            {
                RevenueCat.RefundRequestStatus.Success => RefundRequestStatus.Submitted,
                RevenueCat.RefundRequestStatus.UserCancelled => RefundRequestStatus.Failed,
                _ => RefundRequestStatus.Error,
            };
        }

        /// <summary>
        /// The configured SDK; a call before <see cref="Initialize"/> throws.
        /// </summary>
        private Purchases Sdk => _purchases ?? throw new InvalidOperationException("RevenueCat is not initialized.");

        /// <summary>
        /// A package without an SDK product gets a null Product; with one, Pricing is always filled
        /// from the product's price and currency code.
        /// </summary>
        private static OfferingDto ToDto(Offering offering) => new()
        {
            Identifier = offering.Identifier,
            IsCurrent = offering.IsCurrent,
            AvailablePackages = offering.AvailablePackages.Select(p => new PackageDto
            {
                Identifier = p.Identifier,
                OfferingIdentifier = p.OfferingIdentifier,
                Product = p.Product is null ? null : new ProductDto
                {
                    Sku = p.Product.Sku,
                    Pricing = new PricingDto { Price = p.Product.Price, CurrencyCode = p.Product.CurrencyCode },
                },
            }).ToList(),
        };

        /// <summary>
        /// Copies each entitlement, active or not; an empty SDK list gives an empty Entitlements
        /// list.
        /// </summary>
        private static CustomerInfoDto ToDto(CustomerInfo info) => new()
        {
            ManagementURL = info.ManagementUrl,
            Entitlements = info.Entitlements.Select(e => new EntitlementInfoDto
            {
                Identifier = e.Identifier,
                IsActive = e.IsActive,
                WillRenew = e.WillRenew,
                ExpirationDate = e.ExpirationDate,
            }).ToList(),
        };
    }
}
