// Stands in for Windows.Devices.Radios.RadioState of the Windows SDK projection.
namespace Windows.Devices.Radios;

public enum RadioState
{
    Unknown = 0,
    On = 1,
    Off = 2,
    Disabled = 3,
}
