// Stands in for Windows.Media.Capture.Frames.MediaFrameReaderStartStatus of the Windows SDK projection.
namespace Windows.Media.Capture.Frames;

public enum MediaFrameReaderStartStatus
{
    Success = 0,
    UnknownFailure = 1,
    DeviceNotAvailable = 2,
    OutputFormatNotSupported = 3,
    ExclusiveControlNotAvailable = 4,
}
