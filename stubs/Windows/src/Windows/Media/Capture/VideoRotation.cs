// Stands in for Windows.Media.Capture.VideoRotation of the Windows SDK projection.
namespace Windows.Media.Capture;

public enum VideoRotation
{
    None = 0,
    Clockwise90Degrees = 1,
    Clockwise180Degrees = 2,
    Clockwise270Degrees = 3,
}
