// Stands in for Windows.Security.Authorization.AppCapabilityAccess.AppCapability of the Windows SDK
// projection. The stand-in host has no capability model or privacy settings (the app runs
// unpackaged), so nothing restricts a capability: every check reports Allowed, and a request needs
// no prompt.
using Windows.Foundation;

namespace Windows.Security.Authorization.AppCapabilityAccess;

public sealed class AppCapability
{
    private AppCapability(string capabilityName) => CapabilityName = capabilityName;

    public string CapabilityName { get; }

    public static AppCapability Create(string capabilityName) => new(capabilityName);

    public AppCapabilityAccessStatus CheckAccess() => AppCapabilityAccessStatus.Allowed;

    public IAsyncOperation<AppCapabilityAccessStatus> RequestAccessAsync() =>
        TaskAsyncOperation<AppCapabilityAccessStatus>.FromResult(CheckAccess());

    public static IAsyncOperation<IReadOnlyDictionary<string, AppCapabilityAccessStatus>> RequestAccessForCapabilitiesAsync(IEnumerable<string> capabilityNames) =>
        TaskAsyncOperation<IReadOnlyDictionary<string, AppCapabilityAccessStatus>>.FromResult(
            capabilityNames.Distinct().ToDictionary(n => n, n => Create(n).CheckAccess()));
}
