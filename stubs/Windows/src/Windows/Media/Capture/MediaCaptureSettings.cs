// Stands in for Windows.Media.Capture.MediaCaptureSettings of the Windows SDK projection: the devices an initialized session uses.
namespace Windows.Media.Capture;

public sealed class MediaCaptureSettings
{
    internal MediaCaptureSettings(string videoDeviceId, string audioDeviceId)
    {
        VideoDeviceId = videoDeviceId;
        AudioDeviceId = audioDeviceId;
    }

    public string VideoDeviceId { get; }

    /// <summary>Empty: the stand-in host has no audio capture device.</summary>
    public string AudioDeviceId { get; }
}
