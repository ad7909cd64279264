// Stands in for Windows.Media.Capture.MediaCaptureMemoryPreference of the Windows SDK projection.
namespace Windows.Media.Capture;

public enum MediaCaptureMemoryPreference
{
    Auto = 0,
    Cpu = 1,
}
