// Stands in for Windows.Media.Capture.MediaCaptureFailedEventArgs of the Windows SDK projection: why a capture session failed.
namespace Windows.Media.Capture;

public sealed class MediaCaptureFailedEventArgs
{
    internal MediaCaptureFailedEventArgs(uint code, string message)
    {
        Code = code;
        Message = message;
    }

    public uint Code { get; }

    public string Message { get; }
}
