namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Lifecycle phase of one <see cref="CameraTriggeredVideoSession"/>.
/// </summary>
public enum CameraTriggeredVideoPhase
{
    WaitingForStart,
    Recording,
    Stopped,
    Finished,
}
