// Stands in for Windows.Media.MediaProperties.IMediaEncodingProperties of the Windows SDK projection:
// the format of a media stream.
namespace Windows.Media.MediaProperties;

public interface IMediaEncodingProperties
{
    string Type { get; }

    string Subtype { get; set; }
}
