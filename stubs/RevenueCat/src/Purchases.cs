// Stands in for RevenueCat.Purchases of the RevenueCat purchases SDK: the configured SDK
// instance. No store is reached: every answer is the unpaid one (no offerings, no
// entitlements, a purchase is never completed, a refund request is never started), unless a
// test has set other answers through PurchasesTesting.
namespace RevenueCat;

public sealed class Purchases
{
    private Purchases()
    {
    }

    /// <summary>
    /// Configures the SDK with the public API key. As in the SDK, a blank key is refused.
    /// </summary>
    public static Purchases Configure(string apiKey)
    {
        if (string.IsNullOrWhiteSpace(apiKey))
            throw new ArgumentException("API key must not be empty.", nameof(apiKey));

        return new Purchases();
    }

    /// <summary>Raised with the new customer info after a log-in, log-out or restore.</summary>
    public event Action<CustomerInfo>? CustomerInfoUpdated;

    public Task<IReadOnlyList<Offering>> GetOfferingsAsync(bool forceRefresh, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(PurchasesTesting.Offerings);
    }

    public Task<CustomerInfo> GetCustomerInfoAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(PurchasesTesting.CustomerInfo);
    }

    /// <summary>
    /// Buys the package's product. Without a store nothing is bought: the outcome carries
    /// <see cref="PurchasesErrorCode.PurchaseNotAllowedError"/> and no transaction, unless a
    /// test has let purchases complete.
    /// </summary>
    public Task<PurchaseOutcome> PurchaseAsync(Package package, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(package);
        cancellationToken.ThrowIfCancellationRequested();

        if (!PurchasesTesting.PurchasesComplete)
            return Task.FromResult(new PurchaseOutcome(null, PurchasesTesting.CustomerInfo, PurchasesErrorCode.PurchaseNotAllowedError));

        var transaction = new StoreTransaction(Guid.NewGuid().ToString("N"), package.Product?.Sku ?? package.Identifier, DateTime.UtcNow);
        return Task.FromResult(new PurchaseOutcome(transaction, PurchasesTesting.CustomerInfo, null));
    }

    public Task<CustomerInfo> RestorePurchasesAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var info = PurchasesTesting.CustomerInfo;
        CustomerInfoUpdated?.Invoke(info);
        return Task.FromResult(info);
    }

    public Task<CustomerInfo> LogInAsync(string appUserId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(appUserId))
            throw new ArgumentException("App user id must not be empty.", nameof(appUserId));
        cancellationToken.ThrowIfCancellationRequested();

        var info = PurchasesTesting.CustomerInfo;
        CustomerInfoUpdated?.Invoke(info);
        return Task.FromResult(info);
    }

    public Task<CustomerInfo> LogOutAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var info = PurchasesTesting.CustomerInfo;
        CustomerInfoUpdated?.Invoke(info);
        return Task.FromResult(info);
    }

    /// <summary>
    /// Asks the store to start a refund for the active entitlement. Without a store no refund
    /// can be started.
    /// </summary>
    public Task<RefundRequestStatus> BeginRefundRequestForActiveEntitlementAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(RefundRequestStatus.Error);
    }
}
