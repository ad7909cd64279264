// Stands in for Windows.Media.Capture.Frames.MediaFrameReference of the Windows SDK projection: one acquired frame.
namespace Windows.Media.Capture.Frames;

public sealed class MediaFrameReference : IDisposable
{
    internal MediaFrameReference(VideoMediaFrame videoMediaFrame, TimeSpan systemRelativeTime)
    {
        VideoMediaFrame = videoMediaFrame;
        SystemRelativeTime = systemRelativeTime;
    }

    public VideoMediaFrame VideoMediaFrame { get; }

    public TimeSpan? SystemRelativeTime { get; }

    public void Dispose() => VideoMediaFrame.SoftwareBitmap.Dispose();
}
