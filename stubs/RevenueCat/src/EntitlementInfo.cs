// Stands in for RevenueCat.EntitlementInfo of the RevenueCat purchases SDK: one entitlement of
// the user and whether it is active now.
namespace RevenueCat;

public sealed record EntitlementInfo(string Identifier, bool IsActive, bool WillRenew, DateTime? ExpirationDate);
