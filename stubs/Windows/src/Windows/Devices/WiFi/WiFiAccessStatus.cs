// Stands in for Windows.Devices.WiFi.WiFiAccessStatus of the Windows SDK projection.
namespace Windows.Devices.WiFi;

public enum WiFiAccessStatus
{
    Unspecified = 0,
    Allowed = 1,
    DeniedByUser = 2,
    DeniedBySystem = 3,
}
