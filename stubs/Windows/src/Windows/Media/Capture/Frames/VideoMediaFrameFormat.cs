// Stands in for Windows.Media.Capture.Frames.VideoMediaFrameFormat of the Windows SDK projection: the picture size of a frame format.
namespace Windows.Media.Capture.Frames;

public sealed class VideoMediaFrameFormat
{
    internal VideoMediaFrameFormat(uint width, uint height)
    {
        Width = width;
        Height = height;
    }

    public uint Width { get; }

    public uint Height { get; }
}
