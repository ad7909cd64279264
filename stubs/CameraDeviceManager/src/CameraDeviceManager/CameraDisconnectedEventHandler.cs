// Stands in for CameraDeviceManager.CameraDisconnectedEventHandler of the camera vendors' device manager: a
// camera was disconnected.
using BaseCameraDevice;

namespace CameraDeviceManager;

public delegate void CameraDisconnectedEventHandler(ICameraDevice cameraDevice);
