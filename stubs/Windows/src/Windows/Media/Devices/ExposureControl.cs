// Stands in for Windows.Media.Devices.ExposureControl of the Windows SDK projection. The stand-in
// host's cameras have no exposure control: it is unsupported.
namespace Windows.Media.Devices;

public sealed class ExposureControl
{
    internal ExposureControl()
    {
    }

    public bool Supported => false;

    public bool Auto => false;

    public TimeSpan Value => TimeSpan.Zero;
}
