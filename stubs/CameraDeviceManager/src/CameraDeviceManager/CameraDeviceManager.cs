// Stands in for CameraDeviceManager.CameraDeviceManager of the camera vendors' device manager: finds the
// cameras connected (Canon EDSDK, WIA, MTP), connects them and reports them. The stand-in has none of
// these drivers: a scan finds no camera, so no camera is ever connected, selected or reported busy; each
// scan is reported (ScanReported) as one that found nothing.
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

    private void Scan(string reason)
    {
        var sw = Stopwatch.StartNew();
        // No driver is present, so nothing is found; nothing is connected or raised.
        sw.Stop();
        ScanReported?.Invoke(new CameraScanReport(reason, sw.ElapsedMilliseconds,
            canonSdkError: "Canon EDSDK is not available on this machine"));
    }
}
