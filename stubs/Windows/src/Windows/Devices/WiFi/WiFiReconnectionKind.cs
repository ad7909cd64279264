// Stands in for Windows.Devices.WiFi.WiFiReconnectionKind of the Windows SDK projection.
namespace Windows.Devices.WiFi;

public enum WiFiReconnectionKind
{
    Automatic = 0,
    Manual = 1,
}
