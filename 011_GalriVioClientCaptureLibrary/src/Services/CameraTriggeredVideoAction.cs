namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// What the device should do after feeding a poll or tick to <see cref="CameraTriggeredVideoSession"/>.
/// </summary>
public enum CameraTriggeredVideoAction
{
    None,
    StopStaleRecording,
    RecordingStarted,
    PhotographerStopped,
    StopForMaxDuration,
    StopRestartedRecording,
}
