// Stands in for Windows.Media.Capture.Frames.MediaFrameFormat of the Windows SDK projection: a format a frame source can deliver.
using Windows.Media.MediaProperties;

namespace Windows.Media.Capture.Frames;

public sealed class MediaFrameFormat
{
    internal MediaFrameFormat(string subtype, VideoMediaFrameFormat videoFormat, MediaRatio frameRate)
    {
        Subtype = subtype;
        VideoFormat = videoFormat;
        FrameRate = frameRate;
    }

    public string Subtype { get; }

    public VideoMediaFrameFormat VideoFormat { get; }

    public MediaRatio FrameRate { get; }
}
