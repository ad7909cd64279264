// Stands in for Windows.Media.Devices.MediaDeviceControlCapabilities of the Windows SDK projection:
// what a camera control supports. The stand-in host's cameras have no adjustable controls.
namespace Windows.Media.Devices;

public sealed class MediaDeviceControlCapabilities
{
    internal MediaDeviceControlCapabilities()
    {
    }

    public bool Supported => false;

    public bool AutoModeSupported => false;

    public double Min => 0;

    public double Max => 0;

    public double Step => 0;

    public double Default => 0;
}
