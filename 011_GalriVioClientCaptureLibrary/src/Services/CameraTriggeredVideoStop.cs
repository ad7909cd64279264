namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Why a camera-triggered recording ended.
/// </summary>
public enum CameraTriggeredVideoStop
{
    Photographer,
    MaxDuration,
    Cancelled,
}
