// Stands in for RevenueCat.CustomerInfo of the RevenueCat purchases SDK: the user's
// entitlements and the store page where subscriptions are managed.
namespace RevenueCat;

public sealed record CustomerInfo(IReadOnlyList<EntitlementInfo> Entitlements, string? ManagementUrl)
{
    /// <summary>No entitlements, no management page: an unpaid user.</summary>
    public static CustomerInfo Empty { get; } = new([], null);
}
