// Stands in for Windows.Media.Capture.Frames.MediaFrameArrivedEventArgs of the Windows SDK projection: a new frame is ready to acquire.
namespace Windows.Media.Capture.Frames;

public sealed class MediaFrameArrivedEventArgs
{
    internal MediaFrameArrivedEventArgs()
    {
    }
}
