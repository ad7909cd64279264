// Stands in for BaseCameraDevice.Classes.PhotoCapturedEventArgs of the camera vendors' device library: the
// picture a camera took.
namespace BaseCameraDevice.Classes;

public class PhotoCapturedEventArgs : EventArgs
{
}
