// Stands in for Windows.Media.MediaProperties.VideoEncodingProperties of the Windows SDK projection:
// the format of a video stream.
namespace Windows.Media.MediaProperties;

public sealed class VideoEncodingProperties : IMediaEncodingProperties
{
    internal VideoEncodingProperties(string subtype, uint width, uint height, MediaRatio frameRate)
    {
        Subtype = subtype;
        Width = width;
        Height = height;
        FrameRate = frameRate;
    }

    public string Type => "Video";

    public string Subtype { get; set; }

    public uint Width { get; set; }

    public uint Height { get; set; }

    public MediaRatio FrameRate { get; }
}
