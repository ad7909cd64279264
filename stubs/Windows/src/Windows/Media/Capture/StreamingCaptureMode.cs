// Stands in for Windows.Media.Capture.StreamingCaptureMode of the Windows SDK projection.
namespace Windows.Media.Capture;

public enum StreamingCaptureMode
{
    AudioAndVideo = 0,
    Audio = 1,
    Video = 2,
}
