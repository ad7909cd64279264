// Stands in for Windows.Media.Devices.WhiteBalanceControl of the Windows SDK projection. The
// stand-in host's cameras have no white-balance control: it is unsupported.
namespace Windows.Media.Devices;

public sealed class WhiteBalanceControl
{
    internal WhiteBalanceControl()
    {
    }

    public bool Supported => false;

    public ColorTemperaturePreset Preset => ColorTemperaturePreset.Auto;

    public uint Value => 0;
}
