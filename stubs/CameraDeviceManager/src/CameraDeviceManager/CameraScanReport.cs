// Stands in for CameraDeviceManager.CameraScanReport of the camera vendors' device manager: what one camera
// scan found: the Canon bodies the EDSDK listed, the cameras Windows lists and whether the scan listed them,
// programs that may hold a camera, and the WIA result. HasProblem is set when Windows lists a camera that
// the scan did not; Signature names such a problem so that repeats can be told apart.
namespace CameraDeviceManager;

public class CameraScanReport
{
    public CameraScanReport(string reason, long durationMs, int canonSdkCount = 0, string? canonSdkError = null,
        IReadOnlyList<CanonBodyResult>? canonBodies = null, IReadOnlyList<WindowsCameraResult>? windowsCameras = null,
        IReadOnlyList<string>? cameraApps = null, string? wiaResult = null)
    {
        Reason = reason;
        DurationMs = durationMs;
        CanonSdkCount = canonSdkCount;
        CanonSdkError = canonSdkError;
        CanonBodies = canonBodies ?? Array.Empty<CanonBodyResult>();
        WindowsCameras = windowsCameras ?? Array.Empty<WindowsCameraResult>();
        CameraApps = cameraApps ?? Array.Empty<string>();
        WiaResult = wiaResult;
    }

    public string Reason { get; }

    public long DurationMs { get; }

    public int CanonSdkCount { get; }

    public string? CanonSdkError { get; }

    public IReadOnlyList<CanonBodyResult> CanonBodies { get; }

    public IReadOnlyList<WindowsCameraResult> WindowsCameras { get; }

    public IReadOnlyList<string> CameraApps { get; }

    public string? WiaResult { get; }

    public bool HasProblem => WindowsCameras.Any(w => !w.Listed);

    public string Signature => string.Join("|", WindowsCameras.Where(w => !w.Listed).Select(w => w.Name + "@" + w.Usb));

    public string CanonBodiesText => string.Join(",", CanonBodies.Select(b => b.Name));

    public string WindowsCamerasText => string.Join(",", WindowsCameras.Select(w => w.Name + (w.Listed ? "" : "(not listed)")));
}
