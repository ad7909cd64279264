// Stands in for Windows.Media.Devices.VideoDeviceController of the Windows SDK projection: a capture
// session's camera settings. The picture-folder webcam offers its one frame format on the preview
// and record streams, has no separate photo stream (a photo is taken from the preview stream) and
// has no adjustable controls.
using Windows.Media.Capture;
using Windows.Media.MediaProperties;

namespace Windows.Media.Devices;

public sealed class VideoDeviceController
{
    private readonly Func<VideoEncodingProperties> _current;

    internal VideoDeviceController(Func<VideoEncodingProperties> current) => _current = current;

    public MediaDeviceControl WhiteBalance { get; } = new();

    public MediaDeviceControl Exposure { get; } = new();

    public MediaDeviceControl Brightness { get; } = new();

    public MediaDeviceControl Contrast { get; } = new();

    public MediaDeviceControl Hue { get; } = new();

    public MediaDeviceControl BacklightCompensation { get; } = new();

    public MediaDeviceControl Focus { get; } = new();

    public WhiteBalanceControl WhiteBalanceControl { get; } = new();

    public ExposureControl ExposureControl { get; } = new();

    public IReadOnlyList<IMediaEncodingProperties> GetAvailableMediaStreamProperties(MediaStreamType mediaStreamType) =>
        mediaStreamType is MediaStreamType.VideoPreview or MediaStreamType.VideoRecord
            ? new IMediaEncodingProperties[] { _current() }
            : Array.Empty<IMediaEncodingProperties>();

    public IMediaEncodingProperties? GetMediaStreamProperties(MediaStreamType mediaStreamType) =>
        mediaStreamType is MediaStreamType.VideoPreview or MediaStreamType.VideoRecord or MediaStreamType.Photo
            ? _current()
            : null;

    public bool TryGetPowerlineFrequency(out PowerlineFrequency value)
    {
        value = PowerlineFrequency.Disabled;
        return false;
    }
}
