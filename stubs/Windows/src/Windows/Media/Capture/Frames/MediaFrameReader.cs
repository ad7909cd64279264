// Stands in for Windows.Media.Capture.Frames.MediaFrameReader of the Windows SDK projection: reads
// frames from a frame source. While started it takes the next picture of the picture-folder webcam
// at the source's frame rate, keeps it as the latest frame and raises FrameArrived (on a pool
// thread). It delivers BGRA8 only: a reader asked for another subtype does not start
// (OutputFormatNotSupported).
using Windows.Foundation;
using Windows.Media.MediaProperties;

namespace Windows.Media.Capture.Frames;

public sealed class MediaFrameReader : IDisposable
{
    private readonly MediaCapture _capture;
    private readonly MediaFrameSource _source;
    private readonly string? _subtype;
    private readonly object _gate = new();
    private CancellationTokenSource? _running;
    private Task _loop = Task.CompletedTask;
    private MediaFrameReference? _latest;
    private long _startedAt;

    internal MediaFrameReader(MediaCapture capture, MediaFrameSource source, string? subtype)
    {
        _capture = capture;
        _source = source;
        _subtype = subtype;
    }

    public event TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs>? FrameArrived;

    public IAsyncOperation<MediaFrameReaderStartStatus> StartAsync()
    {
        if (_subtype is not null && !string.Equals(_subtype, MediaEncodingSubtypes.Bgra8, StringComparison.OrdinalIgnoreCase))
            return TaskAsyncOperation<MediaFrameReaderStartStatus>.FromResult(MediaFrameReaderStartStatus.OutputFormatNotSupported);
        if (_capture.Webcam is not { } webcam)
            return TaskAsyncOperation<MediaFrameReaderStartStatus>.FromResult(MediaFrameReaderStartStatus.DeviceNotAvailable);
        lock (_gate)
        {
            if (_running is null)
            {
                _running = new CancellationTokenSource();
                _startedAt = Environment.TickCount64;
                _loop = RunAsync(webcam, _running.Token);
            }
        }
        return TaskAsyncOperation<MediaFrameReaderStartStatus>.FromResult(MediaFrameReaderStartStatus.Success);
    }

    public IAsyncAction StopAsync()
    {
        Task loop;
        lock (_gate)
        {
            _running?.Cancel();
            _running = null;
            loop = _loop;
        }
        return new TaskAsyncAction(loop);
    }

    /// <summary>The latest frame not yet acquired, or null when none has arrived since.</summary>
    public MediaFrameReference? TryAcquireLatestFrame() => Interlocked.Exchange(ref _latest, null);

    public void Dispose()
    {
        lock (_gate)
        {
            _running?.Cancel();
            _running = null;
        }
        Interlocked.Exchange(ref _latest, null)?.Dispose();
    }

    private async Task RunAsync(PictureFolderWebcam webcam, CancellationToken stop)
    {
        MediaRatio rate = _source.CurrentFormat.FrameRate;
        var period = TimeSpan.FromSeconds(rate.Numerator == 0 ? 1.0 : (double)rate.Denominator / rate.Numerator);
        using var timer = new PeriodicTimer(period);
        try
        {
            do
            {
                MediaFrameReference frame;
                try
                {
                    frame = new MediaFrameReference(new VideoMediaFrame(webcam.NextFrame()),
                        TimeSpan.FromMilliseconds(Environment.TickCount64 - _startedAt));
                }
                catch (Exception ex)
                {
                    // The pictures are gone: the device failed, as a camera that is unplugged.
                    _capture.ReportFailure(ex);
                    return;
                }
                Interlocked.Exchange(ref _latest, frame)?.Dispose();
                FrameArrived?.Invoke(this, new MediaFrameArrivedEventArgs());
            }
            while (await timer.WaitForNextTickAsync(stop).ConfigureAwait(false));
        }
        catch (OperationCanceledException)
        {
        }
    }
}
