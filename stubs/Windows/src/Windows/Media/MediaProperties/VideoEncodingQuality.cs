// Stands in for Windows.Media.MediaProperties.VideoEncodingQuality of the Windows SDK projection.
namespace Windows.Media.MediaProperties;

public enum VideoEncodingQuality
{
    Auto = 0,
    HD1080p = 1,
    HD720p = 2,
    Wvga = 3,
    Ntsc = 4,
    Pal = 5,
    Vga = 6,
    Qvga = 7,
    Uhd2160p = 8,
    Uhd4320p = 9,
}
