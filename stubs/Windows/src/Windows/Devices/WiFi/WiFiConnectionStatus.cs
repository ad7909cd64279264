// Stands in for Windows.Devices.WiFi.WiFiConnectionStatus of the Windows SDK projection.
namespace Windows.Devices.WiFi;

public enum WiFiConnectionStatus
{
    UnspecifiedFailure = 0,
    Success = 1,
    AccessRevoked = 2,
    InvalidCredential = 3,
    NetworkNotAvailable = 4,
    Timeout = 5,
    UnsupportedAuthenticationProtocol = 6,
}
