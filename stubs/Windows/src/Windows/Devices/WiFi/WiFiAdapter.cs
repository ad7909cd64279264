// Stands in for Windows.Devices.WiFi.WiFiAdapter of the Windows SDK projection. The stand-in host has
// no Wi-Fi adapter: FindAllAdaptersAsync finds none, so no instance is ever made. Access itself is
// not restricted (no privacy settings), so RequestAccessAsync reports Allowed.
using Windows.Foundation;
using Windows.Networking.Connectivity;
using Windows.Security.Credentials;

namespace Windows.Devices.WiFi;

public sealed class WiFiAdapter
{
    private WiFiAdapter()
    {
    }

    public NetworkAdapter NetworkAdapter { get; } = null!;

    public WiFiNetworkReport NetworkReport { get; } = new();

    public static IAsyncOperation<WiFiAccessStatus> RequestAccessAsync() =>
        TaskAsyncOperation<WiFiAccessStatus>.FromResult(WiFiAccessStatus.Allowed);

    public static IAsyncOperation<IReadOnlyList<WiFiAdapter>> FindAllAdaptersAsync() =>
        TaskAsyncOperation<IReadOnlyList<WiFiAdapter>>.FromResult(Array.Empty<WiFiAdapter>());

    public IAsyncAction ScanAsync() => TaskAsyncAction.Completed();

    public IAsyncOperation<WiFiConnectionResult> ConnectAsync(WiFiAvailableNetwork availableNetwork, WiFiReconnectionKind reconnectionKind, PasswordCredential? passwordCredential) =>
        TaskAsyncOperation<WiFiConnectionResult>.FromResult(new WiFiConnectionResult(WiFiConnectionStatus.NetworkNotAvailable));
}
