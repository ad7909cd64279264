namespace GalriVio.Client.CaptureLibrary.Enums;

/// <summary>
/// Why the preview stream is not delivering new frames; None while it flows.
/// </summary>
public enum PreviewStallReason
{
    None,
    Unresponsive,
    Capturing,
    Recording,
    Offline,
    Initializing,
    InvalidFrames,
}
