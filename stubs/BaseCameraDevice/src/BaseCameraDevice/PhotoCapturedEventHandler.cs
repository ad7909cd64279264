// Stands in for BaseCameraDevice.PhotoCapturedEventHandler of the camera vendors' device library: a
// camera took a picture.
using BaseCameraDevice.Classes;

namespace BaseCameraDevice;

public delegate void PhotoCapturedEventHandler(object sender, PhotoCapturedEventArgs eventArgs);
