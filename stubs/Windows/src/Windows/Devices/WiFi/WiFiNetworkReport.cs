// Stands in for Windows.Devices.WiFi.WiFiNetworkReport of the Windows SDK projection: what a scan found.
namespace Windows.Devices.WiFi;

public sealed class WiFiNetworkReport
{
    internal WiFiNetworkReport()
    {
    }

    public IReadOnlyList<WiFiAvailableNetwork> AvailableNetworks { get; } = Array.Empty<WiFiAvailableNetwork>();
}
