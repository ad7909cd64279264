// Stands in for RevenueCat.Package of the RevenueCat purchases SDK: one purchasable package of
// an offering and its store product.
namespace RevenueCat;

public sealed record Package(string Identifier, string OfferingIdentifier, StoreProduct? Product);
