// Stands in for CameraDeviceManager.CameraConnectedEventHandler of the camera vendors' device manager: a
// camera was connected.
using BaseCameraDevice;

namespace CameraDeviceManager;

public delegate void CameraConnectedEventHandler(ICameraDevice cameraDevice);
