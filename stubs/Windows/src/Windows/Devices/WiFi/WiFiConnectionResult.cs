// Stands in for Windows.Devices.WiFi.WiFiConnectionResult of the Windows SDK projection: the outcome
// of connecting to a network.
namespace Windows.Devices.WiFi;

public sealed class WiFiConnectionResult
{
    internal WiFiConnectionResult(WiFiConnectionStatus status) => ConnectionStatus = status;

    public WiFiConnectionStatus ConnectionStatus { get; }
}
