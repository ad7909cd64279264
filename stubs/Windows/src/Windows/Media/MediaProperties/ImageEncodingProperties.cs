// Stands in for Windows.Media.MediaProperties.ImageEncodingProperties of the Windows SDK projection:
// the format of a still picture.
namespace Windows.Media.MediaProperties;

public sealed class ImageEncodingProperties : IMediaEncodingProperties
{
    public string Type => "Image";

    public string Subtype { get; set; } = string.Empty;

    /// <summary>0 means the capture's own size.</summary>
    public uint Width { get; set; }

    public uint Height { get; set; }

    public static ImageEncodingProperties CreateJpeg() => new() { Subtype = MediaEncodingSubtypes.Jpeg };
}
