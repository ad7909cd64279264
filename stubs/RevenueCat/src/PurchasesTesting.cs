// Stands in for nothing of the SDK: the one door through which a test may give the stand-in
// other answers than the unpaid ones. The program never calls it; no setting or start-up path
// reaches it.
namespace RevenueCat;

public static class PurchasesTesting
{
    private static readonly object _lock = new();
    private static IReadOnlyList<Offering> _offerings = [];
    private static CustomerInfo _customerInfo = CustomerInfo.Empty;
    private static bool _purchasesComplete;

    internal static IReadOnlyList<Offering> Offerings
    {
        get { lock (_lock) return _offerings; }
    }

    internal static CustomerInfo CustomerInfo
    {
        get { lock (_lock) return _customerInfo; }
    }

    internal static bool PurchasesComplete
    {
        get { lock (_lock) return _purchasesComplete; }
    }

    /// <summary>For a test: the offerings the SDK answers with.</summary>
    public static void SetOfferings(IEnumerable<Offering> offerings)
    {
        lock (_lock) _offerings = offerings.ToList();
    }

    /// <summary>For a test: the customer info (entitlements) the SDK answers with.</summary>
    public static void SetCustomerInfo(CustomerInfo customerInfo)
    {
        lock (_lock) _customerInfo = customerInfo ?? CustomerInfo.Empty;
    }

    /// <summary>For a test: whether a purchase completes with a transaction.</summary>
    public static void SetPurchasesComplete(bool complete)
    {
        lock (_lock) _purchasesComplete = complete;
    }

    /// <summary>Back to the unpaid answers.</summary>
    public static void Reset()
    {
        lock (_lock)
        {
            _offerings = [];
            _customerInfo = CustomerInfo.Empty;
            _purchasesComplete = false;
        }
    }
}
