// Stands in for CameraDeviceManager.CameraDeviceManager of the camera vendors' device manager: finds the
// cameras connected (Canon EDSDK, WIA, MTP), connects them and reports them. The stand-in has none of
// these drivers: a scan finds only the picture-folder camera that STUB_DSLR_FOLDER names (see
// PictureFolderCamera), raising CameraConnected when it appears and CameraDisconnected when it goes; no
// camera is ever reported busy. Each scan is reported (ScanReported) with no Canon body found.
using System.Diagnostics;
using BaseCameraDevice;

namespace CameraDeviceManager;

public class CameraDeviceManager
{
    public CameraDeviceManager(string? dataFolder = null)
    {
    }

    public ICameraDevice? SelectedCameraDevice { get; set; }

    public bool DetectWebcams { get; set; }

    public bool UseExperimentalDrivers { get; set; }

    public bool DisableNativeDrivers { get; set; }

    /// <summary>Names of Canon cameras that another program holds.</summary>
    public IReadOnlyList<string> BusyCanonCameraNames => Array.Empty<string>();

    public event CameraSelectedEventHandler? CameraSelected;

    public event CameraConnectedEventHandler? CameraConnected;

    public event CameraDisconnectedEventHandler? CameraDisconnected;

    public event Action? BusyCanonCamerasChanged;

    public event Action<CameraScanReport>? ScanReported;

    public void ConnectToCamera() => Scan("connect");

    public void RescanCameras() => Scan("rescan");

    private PictureFolderCamera? _pictureFolderCamera;

    private void Scan(string reason)
    {
        var sw = Stopwatch.StartNew();
        var found = PictureFolderCamera.Find(_pictureFolderCamera);
        if (!ReferenceEquals(found, _pictureFolderCamera))
        {
            var gone = _pictureFolderCamera;
            _pictureFolderCamera = found;
            if (gone is not null)
            {
                gone.Disconnect();
                CameraDisconnected?.Invoke(gone);
            }
            if (found is not null)
                CameraConnected?.Invoke(found);
        }
        sw.Stop();
        ScanReported?.Invoke(new CameraScanReport(reason, sw.ElapsedMilliseconds,
            canonSdkError: "Canon EDSDK is not available on this machine"));
    }
}
