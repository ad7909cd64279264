// Stands in for Windows.Media.Devices.MediaDeviceControl of the Windows SDK projection: one camera
// control (brightness, exposure, ...). The stand-in host's cameras have none: it is unsupported and
// nothing can be read.
namespace Windows.Media.Devices;

public sealed class MediaDeviceControl
{
    internal MediaDeviceControl()
    {
    }

    public MediaDeviceControlCapabilities Capabilities { get; } = new();

    public bool TryGetAuto(out bool value)
    {
        value = false;
        return false;
    }

    public bool TryGetValue(out double value)
    {
        value = 0;
        return false;
    }
}
