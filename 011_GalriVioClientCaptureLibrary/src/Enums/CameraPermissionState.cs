namespace GalriVio.Client.CaptureLibrary.Enums;

/// <summary>
/// Outcome of a camera permission request.
/// </summary>
public enum CameraPermissionState
{
    Unknown,
    Granted,
    Denied,
    Blocked,
    Unavailable,
}
