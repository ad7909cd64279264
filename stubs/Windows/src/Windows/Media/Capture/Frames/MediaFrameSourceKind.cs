// Stands in for Windows.Media.Capture.Frames.MediaFrameSourceKind of the Windows SDK projection.
namespace Windows.Media.Capture.Frames;

public enum MediaFrameSourceKind
{
    Custom = 0,
    Color = 1,
    Infrared = 2,
    Depth = 3,
    Audio = 4,
    Image = 5,
    Metadata = 6,
}
