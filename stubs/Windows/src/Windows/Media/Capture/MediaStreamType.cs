// Stands in for Windows.Media.Capture.MediaStreamType of the Windows SDK projection.
namespace Windows.Media.Capture;

public enum MediaStreamType
{
    VideoPreview = 0,
    VideoRecord = 1,
    Audio = 2,
    Photo = 3,
    Metadata = 4,
}
