namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Answer of <see cref="CameraTriggeredVideoSession.OfferFile"/> for a downloaded file.
/// </summary>
public enum CameraTriggeredVideoFileDecision
{
    Accept,
    NotMovie,
    BeforeRecording,
    AlreadyHaveFile,
}
