// Stands in for Windows.Media.Capture.MediaCaptureInitializationSettings of the Windows SDK projection: which devices a capture session opens.
namespace Windows.Media.Capture;

public sealed class MediaCaptureInitializationSettings
{
    public string VideoDeviceId { get; set; } = string.Empty;

    public string AudioDeviceId { get; set; } = string.Empty;

    public StreamingCaptureMode StreamingCaptureMode { get; set; }

    public MediaCaptureMemoryPreference MemoryPreference { get; set; }
}
