namespace GalriVio.Client.CaptureLibrary.Enums;

/// <summary>
/// What a capture device shoots: a still photo or a video clip.
/// </summary>
public enum CaptureMode
{
    Photo,
    Video,
}
