// Stands in for Windows.Media.Capture.Frames.MediaFrameSource of the Windows SDK projection: one
// source of frames of a capture session (the picture-folder webcam's colour source, which offers
// one format: its pictures' size as BGRA8 at PictureFolderWebcam.FramesPerSecond).
using Windows.Foundation;

namespace Windows.Media.Capture.Frames;

public sealed class MediaFrameSource
{
    internal MediaFrameSource(MediaFrameSourceInfo info, IReadOnlyList<MediaFrameFormat> supportedFormats)
    {
        Info = info;
        SupportedFormats = supportedFormats;
        CurrentFormat = supportedFormats[0];
    }

    public MediaFrameSourceInfo Info { get; }

    public IReadOnlyList<MediaFrameFormat> SupportedFormats { get; }

    public MediaFrameFormat CurrentFormat { get; private set; }

    /// <summary>Only one of SupportedFormats can be set; another format fails as on Windows.</summary>
    public IAsyncAction SetFormatAsync(MediaFrameFormat format)
    {
        if (!SupportedFormats.Contains(format))
            return TaskAsyncAction.Failed(new ArgumentException("The format is not one this source supports.", nameof(format)));
        CurrentFormat = format;
        return TaskAsyncAction.Completed();
    }
}
