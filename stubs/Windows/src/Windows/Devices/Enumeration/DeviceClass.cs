// Stands in for Windows.Devices.Enumeration.DeviceClass of the Windows SDK projection.
namespace Windows.Devices.Enumeration;

public enum DeviceClass
{
    All = 0,
    AudioCapture = 1,
    AudioRender = 2,
    PortableStorageDevice = 3,
    VideoCapture = 4,
    ImageScanner = 5,
    Location = 6,
}
