// Stands in for Windows.Media.MediaProperties.MediaEncodingSubtypes of the Windows SDK projection:
// the names of media subtypes.
namespace Windows.Media.MediaProperties;

public static class MediaEncodingSubtypes
{
    public static string Bgra8 => "BGRA8";

    public static string Jpeg => "JPEG";
}
