// Stands in for CameraDeviceManager.WindowsCameraResult of the camera vendors' device manager: a camera that
// Windows lists, its USB id, and whether the scan listed it too.
namespace CameraDeviceManager;

public class WindowsCameraResult
{
    public WindowsCameraResult(string name, string usb, bool listed)
    {
        Name = name;
        Usb = usb;
        Listed = listed;
    }

    public string Name { get; }

    public string Usb { get; }

    public bool Listed { get; }
}
