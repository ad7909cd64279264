// Stands in for Windows.Devices.WiFi.WiFiAvailableNetwork of the Windows SDK projection: a network a
// scan found. The stand-in host has no Wi-Fi adapter, so none is ever found.
namespace Windows.Devices.WiFi;

public sealed class WiFiAvailableNetwork
{
    private WiFiAvailableNetwork()
    {
    }

    public string Ssid { get; } = string.Empty;
}
