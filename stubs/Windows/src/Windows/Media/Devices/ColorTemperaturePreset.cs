// Stands in for Windows.Media.Devices.ColorTemperaturePreset of the Windows SDK projection.
namespace Windows.Media.Devices;

public enum ColorTemperaturePreset
{
    Auto = 0,
    Manual = 1,
    Cloudy = 2,
    Daylight = 3,
    Flash = 4,
    Fluorescent = 5,
    Tungsten = 6,
    Candlelight = 7,
}
