/*
 * Wraps a DirectShow camera opened through OpenCvSharp as a capture device that offers live
 * preview, single JPEG photos and MP4 recording. StartLiveViewAsync opens the VideoCapture and
 * starts one background CaptureLoop. That loop reads frames and hands each good one to the active
 * writer, then to a pending photo request, then to a throttled preview event. The photo and video
 * methods never read the camera themselves; they pass a TaskCompletionSource or a VideoWriter to
 * the loop through shared fields. _gate serializes opening, closing and starting or stopping a
 * recording, while _writerLock keeps writes and writer disposal apart.
 */
using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Exceptions;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers;
using OpenCvSharp;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Webcam;

internal sealed class WebcamOpenCVDevice : CaptureDeviceBase
{
    /// <summary>
    /// Fallback index, used only when the device path cannot be resolved to a current index.
    /// </summary>
    private readonly int _dshowIndex;
    private readonly string _devicePath;

    private VideoCapture? _capture;
    /// <summary>
    /// Single-slot async lock guarding every change to _capture, the loop fields and the writer.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private CancellationTokenSource? _loopCts;
    private Task? _loopTask;
    /// <summary>
    /// Set by TakePhotoAsync and cleared by whichever side wins a CompareExchange, so only one side
    /// takes a given request.
    /// </summary>
    private TaskCompletionSource<byte[]>? _pendingPhoto;
    private const int PreviewIntervalMs = 100;
    /// <summary>
    /// Starts at MinValue so the first good frame always passes the preview throttle.
    /// </summary>
    private DateTime _lastPreviewUtc = DateTime.MinValue;

    private VideoWriter? _writer;
    private readonly object _writerLock = new();
    /// <summary>
    /// Volatile because the loop reads it without a lock as a cheap check before taking
    /// _writerLock.
    /// </summary>
    private volatile bool _recording;
    private string? _videoPath;

    public WebcamOpenCVDevice(CaptureDeviceInfo id, int dshowIndex, string devicePath) : base(id)
    {
        _dshowIndex = dshowIndex;
        _devicePath = devicePath;
    }

    public override void Start()
    {
        // RaiseCameraReady is reached only if opening succeeded, since a failed open throws.
        StartLiveViewAsync().GetAwaiter().GetResult();
        RaiseCameraReady();
    }

    public override void Stop() => StopLiveViewAsync().GetAwaiter().GetResult();

    public override async Task StartLiveViewAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // An already open capture makes repeated calls return without opening a second capture
            // or loop.
            if (_capture is not null) return;

            // Live re-resolution (new index may differ from the stored one after re-plug)
            var resolved = DirectShowDeviceEnumerator.ResolveIndexByDevicePath(_devicePath);
            // A negative result means the path was not found, so the stored index is used instead.
            var idx = resolved >= 0 ? resolved : _dshowIndex;

            var cap = new VideoCapture(idx, VideoCaptureAPIs.DSHOW);
            if (!cap.IsOpened())
            {
                cap.Dispose();
                throw new CameraUnavailableException(
                    $"Virtual camera '{Id?.Name}' is installed (DShow index {idx}) but produced no stream — " +
                    "its source app is not broadcasting. Start the virtual camera in the source app " +
                    "(OBS: 'Start Virtual Camera', ManyCam/XSplit: enable virtual camera output) and retry. " +
                    "The device stays listed by Windows even when the source app is closed.",
                    new InvalidOperationException($"VideoCapture.IsOpened()=false (CAP_DSHOW index {idx}, devicePath={_devicePath})"),
                    errorCode: "VIRTUAL_CAMERA_NOT_STREAMING");
            }

            // A one-frame buffer makes Read return a recent frame rather than a queued, stale one.
            cap.Set(VideoCaptureProperties.BufferSize, 1);
            _capture = cap;

            _loopCts = new CancellationTokenSource();
            _loopTask = Task.Run(() => CaptureLoop(_loopCts.Token));
        }
        finally { _gate.Release(); }
    }

    public override async Task StopLiveViewAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        CancellationTokenSource? cts;
        Task? task;
        try
        {
            // Fields are detached under the gate. The loop is cancelled and awaited outside it,
            // and the capture is released only afterwards, so Read is never called on a disposed
            // capture.
            cts = _loopCts; _loopCts = null;
            task = _loopTask; _loopTask = null;
        }
        finally { _gate.Release(); }

        try { cts?.Cancel(); } catch { }
        // Loop failures are swallowed so teardown always reaches the release steps.
        if (task is not null) { try { await task.ConfigureAwait(false); } catch { } }
        cts?.Dispose();

        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // No _writerLock is needed here because the loop has already exited.
            var w = _writer;
            _writer = null;
            _recording = false;
            w?.Release();
            w?.Dispose();

            _capture?.Release();
            _capture?.Dispose();
            _capture = null;
        }
        finally { _gate.Release(); }
    }

    private void CaptureLoop(CancellationToken token)
    {
        using var frame = new Mat();

        while (!token.IsCancellationRequested)
        {
            var cap = _capture;
            // The loop ends on cancellation, on a null capture or when Read throws.
            if (cap is null) break;
            bool ok;
            try { ok = cap.Read(frame); } catch { break; }

            if (!ok || frame.Empty())
            {
                // A short sleep after a failed or empty read avoids a busy spin.
                Thread.Sleep(5);
                continue;
            }

            // Write to video if recording
            if (_recording)
            {
                // The lock stops StopVideoAsync from disposing the writer mid-write. Write errors
                // are ignored so one bad frame does not end the loop.
                lock (_writerLock)
                {
                    try { _writer?.Write(frame); } catch { }
                }
            }

            // Fulfil pending photo
            var tcs = _pendingPhoto;
            // The request is taken only if it is still the same object, so one that TakePhotoAsync
            // already abandoned is not completed.
            if (tcs is not null && Interlocked.CompareExchange(ref _pendingPhoto, null, tcs) == tcs)
            {
                try
                {
                    Cv2.ImEncode(".jpg", frame, out var data,
                        new[] { new ImageEncodingParam(ImwriteFlags.JpegQuality, 95) });
                    tcs.TrySetResult(data);
                }
                catch (Exception ex) { tcs.TrySetException(ex); }
            }
            // Preview: throttled
            var now = DateTime.UtcNow;
            // Allows at most one preview per 100 ms, so a 30 fps camera emits roughly every third
            // frame.
            if ((now - _lastPreviewUtc).TotalMilliseconds < PreviewIntervalMs) continue;
            _lastPreviewUtc = now;
            try
            {
                Cv2.ImEncode(".jpg", frame, out var jpeg,
                    new[] { new ImageEncodingParam(ImwriteFlags.JpegQuality, 80) });

                // Milliseconds times 1000 gives microseconds at millisecond resolution, e.g. 5 ms
                // becomes 5000 µs.
                var ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000; // µs
                // Mirroring is not applied to the pixels; it is passed as flags for the consumer
                // to apply.
                RaisePreviewFrameReady(new PreviewFrame(
                    Data: jpeg,
                    Width: frame.Width,
                    Height: frame.Height,
                    TimestampUs: ts,
                    RotationDegrees: 0,
                    FlipH: _previewMirror == PreviewMirrorMode.MirrorHorizontal,
                    FlipV: _previewMirror == PreviewMirrorMode.MirrorVertical,
                    DataLength: 0));
            }
            catch { }
        }
    }

    public override async Task<CaptureResult> TakePhotoAsync(PhotoCaptureOptions? options = null, CancellationToken ct = default)
    {
        // Opens live view on demand, because the photo is produced by the capture loop.
        if (_capture is null) await StartLiveViewAsync().ConfigureAwait(false);

        // Asynchronous continuations keep the awaiting code from running on the capture loop
        // thread inside TrySetResult.
        var tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pendingPhoto = tcs;

        try
        {
            // A 5 second timeout or cancellation lands in the catch and yields a failure result
            // instead of an exception.
            var jpeg = await tcs.Task.WaitAsync(TimeSpan.FromSeconds(5), ct).ConfigureAwait(false);
            return new CaptureResult(true, CaptureResultCode.Success, _id, CaptureMode.Photo, null, jpeg, DateTimeOffset.Now, "");
        }
        catch (Exception ex)
        {
            // Clears the slot only if it still holds this request, so a newer request is not
            // dropped.
            Interlocked.CompareExchange(ref _pendingPhoto, null, tcs);
            return new CaptureResult(false, CaptureResultCode.UnknownError, _id, CaptureMode.Photo, null, null, DateTimeOffset.Now, ex.Message);
        }
    }

    // ---- Video ----

    public override async Task StartVideoAsync(VideoCaptureOptions options, CancellationToken ct = default)
    {
        if (_capture is null) await StartLiveViewAsync().ConfigureAwait(false);

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A second start while recording returns silently.
            if (_recording) return;

            var cap = _capture ?? throw new InvalidOperationException("Sanal kamera açık değil.");
            var w = (int)cap.Get(VideoCaptureProperties.FrameWidth);
            var h = (int)cap.Get(VideoCaptureProperties.FrameHeight);
            var fps = cap.Get(VideoCaptureProperties.Fps);
            // A reported rate of 1 or less, or NaN, falls back to 30 fps.
            if (fps <= 1 || double.IsNaN(fps)) fps = 30;
            // The writer's frame size must match the frames it receives; 1280x720 is used when the
            // driver reports no size.
            if (w <= 0 || h <= 0) { w = 1280; h = 720; }

            // Each recording gets a unique temporary file, which is returned to the caller and not
            // deleted here.
            _videoPath = Path.Combine(Path.GetTempPath(), $"ak_vcam_{Guid.NewGuid():N}.mp4");
            var writer = new VideoWriter(_videoPath, FourCC.MP4V, fps, new OpenCvSharp.Size(w, h), true);
            if (!writer.IsOpened())
            {
                writer.Dispose();
                throw new InvalidOperationException("Sanal kamera VideoWriter açılamadı.");
            }

            _writer = writer;
            _recording = true;
        }
        finally { _gate.Release(); }
    }

    public override async Task<CaptureResult> StopVideoAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        string? filePath;
        try
        {
            // Stopping without an active recording throws rather than returning a failure result.
            if (!_recording) throw new InvalidOperationException("Aktif bir video kaydı yok.");

            lock (_writerLock)
            {
                var w = _writer;
                _writer = null;
                _recording = false;
                w?.Release();
                w?.Dispose();
            }
            filePath = _videoPath;
        }
        finally { _gate.Release(); }

        // A missing or unset file yields a failure result.
        if (string.IsNullOrEmpty(filePath) || !FileHelper.Exists(filePath))
            return new CaptureResult(false, CaptureResultCode.UnknownError, _id, CaptureMode.Video, null, null, DateTimeOffset.Now, "Video dosyası bulunamadı.");

        // The whole file is loaded into memory and returned together with its path.
        var data = await FileHelper.ReadAllBytesAsync(filePath, ct).ConfigureAwait(false);
        return new CaptureResult(true, CaptureResultCode.Success, _id, CaptureMode.Video, filePath, data, DateTimeOffset.Now, "");
    }

    public override async ValueTask DisposeAsync()
    {
        // Errors are ignored so the gate is always disposed.
        try { await StopLiveViewAsync().ConfigureAwait(false); } catch { }
        _gate.Dispose();
        GC.SuppressFinalize(this);
    }
}
