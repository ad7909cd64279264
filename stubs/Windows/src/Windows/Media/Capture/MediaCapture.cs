// Stands in for Windows.Media.Capture.MediaCapture of the Windows SDK projection: a capture session
// on a camera. The only camera of the stand-in host is the picture-folder webcam (the setting
// STUB_WEBCAM_FOLDER, see PictureFolderWebcam); initializing on any other device fails as on
// Windows with no capture device. The session offers one colour frame source, photos (the next
// picture, encoded as JPEG by SkiaSharp) and video recording of those pictures (an MP4 that the
// host's ffmpeg encodes, see PictureFolderRecording).
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;

namespace Windows.Media.Capture;

public sealed class MediaCapture : IDisposable
{
    private const int NoCaptureDevicesAvailable = unchecked((int)0xC00DABE0);

    private readonly Dictionary<string, MediaFrameSource> _frameSources = new();
    private volatile bool _disposed;
    private PictureFolderRecording? _recording;

    public MediaCapture()
    {
        VideoDeviceController = new VideoDeviceController(CurrentVideoProperties);
    }

    public event MediaCaptureFailedEventHandler? Failed;

    public MediaCaptureSettings? MediaCaptureSettings { get; private set; }

    public VideoDeviceController VideoDeviceController { get; }

    public IReadOnlyDictionary<string, MediaFrameSource> FrameSources => _frameSources;

    internal PictureFolderWebcam? Webcam { get; private set; }

    internal VideoRotation PreviewRotation { get; private set; }

    public IAsyncAction InitializeAsync(MediaCaptureInitializationSettings mediaCaptureInitializationSettings)
    {
        PictureFolderWebcam? webcam = PictureFolderWebcam.Current;
        string wanted = mediaCaptureInitializationSettings.VideoDeviceId;
        if (webcam is null || (!string.IsNullOrEmpty(wanted) && wanted != webcam.Device.Id))
            return TaskAsyncAction.Failed(new global::System.Runtime.InteropServices.COMException(
                "No capture devices are available.", NoCaptureDevicesAvailable));

        Webcam = webcam;
        MediaCaptureSettings = new MediaCaptureSettings(webcam.Device.Id, string.Empty);
        var format = new MediaFrameFormat(MediaEncodingSubtypes.Bgra8,
            new VideoMediaFrameFormat((uint)webcam.Width, (uint)webcam.Height),
            new MediaRatio(PictureFolderWebcam.FramesPerSecond, 1));
        var source = new MediaFrameSource(new MediaFrameSourceInfo("color", MediaFrameSourceKind.Color), new[] { format });
        _frameSources[source.Info.Id] = source;
        return TaskAsyncAction.Completed();
    }

    public IAsyncOperation<MediaFrameReader> CreateFrameReaderAsync(MediaFrameSource inputSource) =>
        CreateFrameReaderAsync(inputSource, null);

    public IAsyncOperation<MediaFrameReader> CreateFrameReaderAsync(MediaFrameSource inputSource, string? outputSubtype) =>
        TaskAsyncOperation<MediaFrameReader>.FromResult(new MediaFrameReader(this, inputSource, outputSubtype));

    /// <summary>Writes the webcam's next picture into the stream, as JPEG.</summary>
    public IAsyncAction CapturePhotoToStreamAsync(ImageEncodingProperties type, IRandomAccessStream stream)
    {
        if (Webcam is not { } webcam)
            return TaskAsyncAction.Failed(new InvalidOperationException("The capture session is not initialized."));
        return TaskAsyncAction.Run(async () =>
        {
            using SoftwareBitmap frame = await Task.Run(webcam.NextFrame).ConfigureAwait(false);
            // Always encodes JPEG whatever subtype type names, unlike Windows, which encodes in
            // that format (PNG, BMP and so on); only type's width and height are used here.
            BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, stream);
            encoder.SetSoftwareBitmap(frame);
            if (type.Width > 0 && type.Height > 0)
            {
                encoder.BitmapTransform.ScaledWidth = type.Width;
                encoder.BitmapTransform.ScaledHeight = type.Height;
            }
            await encoder.FlushAsync();
        });
    }

    /// <summary>Starts recording the webcam's frames; StopRecordAsync writes the clip (MP4) into the stream.</summary>
    public IAsyncAction StartRecordToStreamAsync(MediaEncodingProfile encodingProfile, IRandomAccessStream stream)
    {
        if (Webcam is not { } webcam)
            return TaskAsyncAction.Failed(new InvalidOperationException("The capture session is not initialized."));
        // Only this host's InMemoryRandomAccessStream is taken, and encodingProfile is ignored,
        // unlike Windows, which records into any random-access stream in the profile's format.
        if (stream is not InMemoryRandomAccessStream target)
            return TaskAsyncAction.Failed(new ArgumentException("The stream does not come from this host."));
        if (_recording is not null)
            return TaskAsyncAction.Failed(new InvalidOperationException("A recording is already in progress."));
        try
        {
            _recording = PictureFolderRecording.Start(webcam, target);
        }
        catch (Exception e)
        {
            return TaskAsyncAction.Failed(e);
        }
        return TaskAsyncAction.Completed();
    }

    public IAsyncAction StopRecordAsync()
    {
        PictureFolderRecording? recording = Interlocked.Exchange(ref _recording, null);
        return recording is null
            ? TaskAsyncAction.Failed(new InvalidOperationException("No recording is in progress."))
            : TaskAsyncAction.Run(recording.StopAsync);
    }

    public void SetPreviewRotation(VideoRotation value) => PreviewRotation = value;

    public void Dispose()
    {
        _disposed = true;
        Webcam = null;
        Interlocked.Exchange(ref _recording, null)?.Abort();
    }

    /// <summary>The device failed while a reader ran: raises Failed as Windows does.</summary>
    internal void ReportFailure(Exception error)
    {
        if (_disposed) return;
        Failed?.Invoke(this, new MediaCaptureFailedEventArgs(unchecked((uint)error.HResult), error.Message));
    }

    private VideoEncodingProperties CurrentVideoProperties()
    {
        MediaFrameFormat format = _frameSources.Values.FirstOrDefault()?.CurrentFormat
            ?? throw new InvalidOperationException("The capture session is not initialized.");
        return new VideoEncodingProperties(format.Subtype, format.VideoFormat.Width, format.VideoFormat.Height, format.FrameRate);
    }
}
