// Stands in for RevenueCat.Offering of the RevenueCat purchases SDK: a set of packages
// configured in the RevenueCat dashboard.
namespace RevenueCat;

public sealed record Offering(string Identifier, bool IsCurrent, IReadOnlyList<Package> AvailablePackages);
