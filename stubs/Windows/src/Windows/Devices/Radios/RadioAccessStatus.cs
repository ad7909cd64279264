// Stands in for Windows.Devices.Radios.RadioAccessStatus of the Windows SDK projection.
namespace Windows.Devices.Radios;

public enum RadioAccessStatus
{
    Unspecified = 0,
    Allowed = 1,
    DeniedByUser = 2,
    DeniedBySystem = 3,
}
