// Stands in for RevenueCat.StoreTransaction of the RevenueCat purchases SDK: a completed store
// purchase.
namespace RevenueCat;

public sealed record StoreTransaction(string TransactionIdentifier, string ProductIdentifier, DateTime PurchaseDate);
