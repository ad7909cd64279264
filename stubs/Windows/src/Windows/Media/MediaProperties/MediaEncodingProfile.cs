// Stands in for Windows.Media.MediaProperties.MediaEncodingProfile of the Windows SDK projection:
// the container and quality a recording is encoded with.
namespace Windows.Media.MediaProperties;

public sealed class MediaEncodingProfile
{
    private MediaEncodingProfile(string container, VideoEncodingQuality quality)
    {
        Container = container;
        Quality = quality;
    }

    internal string Container { get; }

    internal VideoEncodingQuality Quality { get; }

    public static MediaEncodingProfile CreateMp4(VideoEncodingQuality quality) => new("MPEG4", quality);
}
