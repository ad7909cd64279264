// Stands in for RevenueCat.StoreProduct of the RevenueCat purchases SDK: a store product with
// its price.
namespace RevenueCat;

public sealed record StoreProduct(string Sku, decimal Price, string CurrencyCode);
