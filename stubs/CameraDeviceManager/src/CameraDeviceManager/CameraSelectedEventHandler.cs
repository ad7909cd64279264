// Stands in for CameraDeviceManager.CameraSelectedEventHandler of the camera vendors' device manager: the
// selected camera changed.
using BaseCameraDevice;

namespace CameraDeviceManager;

public delegate void CameraSelectedEventHandler(ICameraDevice oldcameraDevice, ICameraDevice newcameraDevice);
