/*
 * Wraps one Windows MediaCapture video device as a CaptureDeviceBase, providing live preview as
 * JPEG frames, still photos and MP4 recording. Every state change is serialized by one
 * SemaphoreSlim gate, and methods ending in NoLock expect the caller to already hold it.
 * EnsureInitialized opens the session lazily. StartLiveViewAsync then picks a color source format
 * and starts a MediaFrameReader, whose FrameArrived events are throttled and passed through a
 * latest-wins coalescer that converts, scales and JPEG-encodes each frame. TakePhotoAsync either
 * grabs a frame from the running stream or pauses preview to use the photo pin, then restores
 * preview. Device failures and native calls that time out tear the session down, and preview
 * restarts itself at most once per cooldown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;
using GalriVio.Client.CaptureLibrary.Diagnostics;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Exceptions;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.AppInformationLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Webcam;

internal class WebcamDevice : CaptureDeviceBase
{
    /// <summary>
    /// Current session. It is null before initialization and after any teardown. Event handlers
    /// compare their sender against it so that events from a discarded session are ignored.
    /// </summary>
    private volatile MediaCapture _capture;
    /// <summary>
    /// Active preview reader. Discard sets it to null before stopping the old reader, so late
    /// FrameArrived callbacks from that reader fail the reference check.
    /// </summary>
    private volatile MediaFrameReader _frameReader;
    /// <summary>
    /// Set only after InitializeAsync succeeded and the Failed handler was attached. Every teardown
    /// path clears it, which makes the next call reinitialize.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// True while a reader has been started successfully. DiscardFrameReaderNoLockAsync clears it
    /// first thing.
    /// </summary>
    private bool _previewing;
    /// <summary>
    /// Records that the caller wants preview running. The failure handler and the orphan restart
    /// use it to decide whether to bring preview back. Only StopLiveViewAsync, StopAllAsync and
    /// DisposeAsync clear it.
    /// </summary>
    private bool _previewIntended;
    /// <summary>
    /// True between a successful StartRecordToStreamAsync and StopRecordAsync. While it is set,
    /// resolution changes do not restart preview.
    /// </summary>
    private bool _recording;
    /// <summary>
    /// Set before DisposeAsync waits for the gate, so background restart paths that check it
    /// without the lock stop early.
    /// </summary>
    private volatile bool _disposed;
    /// <summary>
    /// Set when a device failure tears down an active recording. StopVideoAsync then reports that
    /// specific error once and clears the flag.
    /// </summary>
    private bool _recordingAbortedByFailure;
    private string _lastVideoPath;
    /// <summary>
    /// Last sampled mean preview color, stored as (R, G, B).
    /// </summary>
    private (int, int, int) _lastPreviewMean;
    /// <summary>
    /// UTC time of that sample. DateTime.MinValue means no sample has been taken yet.
    /// </summary>
    private DateTime _lastPreviewMeanAt;
    /// <summary>
    /// Running count of processed preview frames, used to choose which frames get a mean-color
    /// sample.
    /// </summary>
    private int _previewMeanCounter;
    /// <summary>
    /// Number of upcoming preview frames that are sampled unconditionally. Each successful preview
    /// start sets it to 5.
    /// </summary>
    private volatile int _previewFramesToLog;
    private bool _capsLogged;
    private bool _sourceFormatsLogged;
    /// <summary>
    /// Holds only the newest pending preview request, so slow encoding drops frames instead of
    /// queueing them.
    /// </summary>
    private readonly LatestWinsCoalescer<UpdatePreviewRequest> _updatePreviewCoalescer;
    /// <summary>
    /// Guard for Interlocked.Exchange so the device-disposed counter is decremented once even if
    /// DisposeAsync runs twice.
    /// </summary>
    private int _disposeCounted;
    /// <summary>
    /// HResult that EnsureInitialized retries once. It is compared against Exception.HResult after
    /// an unchecked cast to int.
    /// </summary>
    private const uint HwMftFailedStartStreamingHresult = 3222091524u; // 0xC00D3704
    /// <summary>
    /// Text of the last Failed event, as a hex code plus message. EnsureCaptureAlive puts it in its
    /// exception text.
    /// </summary>
    private volatile string _lastCaptureFailure;
    private byte[] _previewBuffer;
    private int _previewW;
    private int _previewH;

    /// <summary>
    /// Encode-timing aggregates in microseconds. They are static, so they are shared by every
    /// instance, updated lock-free by RecordPreviewEncode and drained by TakePreviewEncodeStats.
    /// </summary>
    private static long _prevEncCount;
    private static long _prevEncTotalUs;
    private static long _prevEncMaxUs;

    /// <summary>
    /// In automatic format selection, a current width at or above this value is kept as is.
    /// </summary>
    private const uint PreferredMinWidth = 1280u;
    /// <summary>
    /// Candidate formats must fit within 1920x1080 to be eligible for automatic selection.
    /// </summary>
    private const uint PreferredMaxWidth = 1920u;
    private const uint PreferredMaxHeight = 1080u;
    /// <summary>
    /// JPEG quality used when a photo is encoded from a live-stream frame instead of the photo pin.
    /// </summary>
    private const float LivePhotoJpegQuality = 0.92f;

    private int counter;

    /// <summary>
    /// Description of the last photo-probe failure, or null when the probe succeeded. It is
    /// appended to preview start-failure messages.
    /// </summary>
    private string _lastProbeFailure;

    /// <summary>
    /// Recording target stream. StartVideoAsync creates it, and StopVideoAsync or
    /// ResetCaptureStateNoLockAsync disposes it.
    /// </summary>
    private InMemoryRandomAccessStream _videoStream;

    /// <summary>
    /// Non-reentrant lock with a count of 1. A method holding it must not call another method that
    /// also takes it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);

    /// <summary>Cooldown so a reader that keeps dying cannot thrash start/teardown.</summary>
    private DateTime _lastSelfRestartUtc = DateTime.MinValue;

    /// <summary>
    /// The list is always replaced as a whole through Volatile read and write, so readers never see
    /// a partly built list.
    /// </summary>
    private IReadOnlyList<CaptureResolution> _supportedResolutions = Array.Empty<CaptureResolution>();

    /// <summary>
    /// Time of the last frame posted to the coalescer, used by OnFrameArrived for throttling.
    /// </summary>
    private DateTime dtLastFrameSent = DateTime.UtcNow;

    /// <summary>
    /// Minimum gap between automatic preview restarts, shared by OnCaptureFailed and
    /// RestartPreviewAfterOrphanAsync.
    /// </summary>
    private static readonly TimeSpan SelfRestartCooldown = TimeSpan.FromSeconds(15L);
    /// <summary>
    /// When the probe, reader stop or format change exceeds its timeout, the native operation keeps
    /// running. Cleanup then moves into a continuation on that task.
    /// </summary>
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(15L);
    private static readonly TimeSpan ReaderStopTimeout = TimeSpan.FromSeconds(5L);
    /// <summary>
    /// Extra time a cancelled photo capture gets to finish before it is counted as orphaned.
    /// </summary>
    private static readonly TimeSpan OrphanConfirmGrace = TimeSpan.FromSeconds(2L);
    private static readonly TimeSpan SetFormatTimeout = TimeSpan.FromSeconds(5L);

    /// <summary>
    /// Counts the device as opened. DisposeAsync balances this once. The coalescer routes each
    /// request to ProcessUpdatePreviewCoalescerAsync.
    /// </summary>
    public WebcamDevice(CaptureDeviceInfo id) : base(id)
    {
        CameraResourceCounters.DeviceOpened();
        _updatePreviewCoalescer = new LatestWinsCoalescer<UpdatePreviewRequest>(ProcessUpdatePreviewCoalescerAsync,
            static _ => { });
    }

    #region CaptureDeviceBase uygulaması

    /// <summary>
    /// Applies the new rotation to the preview stream only while a session exists, and swallows
    /// failures so a rotation change never throws. StartVideoAsync applies the rotation again
    /// before recording.
    /// </summary>
    protected override void OnRotationChanged()
    {
        if (_capture is not null)
        {
            try
            {
                _capture.SetPreviewRotation(MapToVideoRotation(_rotation));
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Sets _disposed before waiting for the gate, so concurrent restart paths bail out. Under the
    /// gate it stops any recording, discards the reader and disposes the session. A failed
    /// StopRecordAsync is ignored so disposal always continues.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        _disposed = true;

        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_recording && _capture is not null)
            {
                try
                {
                    await _capture.StopRecordAsync();
                }
                catch
                {
                }

                _recording = false;
            }

            await DiscardFrameReaderNoLockAsync();
            DisposeCaptureNoLock();
            _initialized = false;
            _previewIntended = false;
        }
        finally
        {
            _gate.Release();
        }

        if (Interlocked.Exchange(ref _disposeCounted, 1) == 0)
            CameraResourceCounters.DeviceDisposed();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Blocks synchronously on initialization and raises CameraReady only after it succeeds.
    /// Initialization exceptions propagate to the caller.
    /// </summary>
    public override void Start()
    {
        EnsureInitialized().GetAwaiter().GetResult();
        RaiseCameraReady();
    }

    /// <summary>
    /// Runs StopAllAsync without waiting for it. The continuation reads t.Exception so a failure is
    /// observed rather than left unobserved.
    /// </summary>
    public override void Stop()
    {
        StopAllAsync().ContinueWith(t =>
        {
            _ = t.Exception;
        }, TaskScheduler.Default);
    }
    #endregion

    /// <summary>
    /// Unknown or zero rotation values map to VideoRotation.None.
    /// </summary>
    private static VideoRotation MapToVideoRotation(CameraRotation r) => r switch
    {
        CameraRotation.Rotate90 => VideoRotation.Clockwise90Degrees,
        CameraRotation.Rotate180 => VideoRotation.Clockwise180Degrees,
        CameraRotation.Rotate270 => VideoRotation.Clockwise270Degrees,
        _ => VideoRotation.None
    };

    /// <summary>
    /// Unknown or zero rotation values map to 0 degrees.
    /// </summary>
    private static int MapToRotationDegrees(CameraRotation r) => r switch
    {
        CameraRotation.Rotate90 => 90,
        CameraRotation.Rotate180 => 180,
        CameraRotation.Rotate270 => 270,
        _ => 0
    };

    /// <summary>
    /// Marked Conditional, so both the call and the evaluation of its argument are removed unless
    /// DEBUG or DEVICELOG is defined.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("DEVICELOG")]
    private static void Log(string msg) => Trace.WriteLine(msg);

    /// <summary>
    /// Looks up the audio device the session chose. It is called without awaiting, and every
    /// failure, including an empty device id, ends quietly.
    /// </summary>
    private static async Task LogAudioDeviceAsync(MediaCapture capture)
    {
        try
        {
            string audioId = capture?.MediaCaptureSettings?.AudioDeviceId;
            if (string.IsNullOrEmpty(audioId)) return;
            try
            {
                DeviceInformation info = await DeviceInformation.CreateFromIdAsync(audioId).AsTask().ConfigureAwait(false);
                string audioName = info?.Name;
                return;
            }
            catch
            {
                return;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Builds a tag with the managed thread id and COM apartment state. It falls back to "apt=?" if
    /// the apartment state cannot be read.
    /// </summary>
    private static string ThreadTag()
    {
        try
        {
            return $"tid={Environment.CurrentManagedThreadId} apt={Thread.CurrentThread.GetApartmentState()}";
        }
        catch
        {
            return $"tid={Environment.CurrentManagedThreadId} apt=?";
        }
    }

    /// <summary>
    /// Full teardown in order: recording, then reader, then session, then video stream. It returns
    /// the preview intent from before the teardown so the caller can decide whether to restart.
    /// _previewIntended itself is left unchanged.
    /// </summary>
    private async Task<bool> ResetCaptureStateNoLockAsync()
    {
        bool wasPreviewIntended = _previewIntended;
        // A recording cut short here is flagged so the next StopVideoAsync reports a device
        // failure instead of a plain "no recording" error.
        if (_recording)
        {
            _recordingAbortedByFailure = true;
            if (_capture is not null)
            {
                try
                {
                    await _capture.StopRecordAsync();
                }
                catch
                {
                }
            }
        }

        // The reader is discarded before the session because it was created from that session.
        await DiscardFrameReaderNoLockAsync();
        DisposeCaptureNoLock();
        try
        {
            _videoStream?.Dispose();
        }
        catch
        {
        }
        _videoStream = null;
        _initialized = false;
        _recording = false;
        return wasPreviewIntended;
    }

    /// <summary>
    /// Sets the field to null before disposing, so concurrent readers of the volatile field see
    /// null rather than a disposed object. SessionClosed is counted only when there was a session.
    /// </summary>
    private void DisposeCaptureNoLock()
    {
        if (_capture is null) return;
        MediaCapture capture = _capture;
        _capture = null;
        try
        {
            capture.Dispose();
        }
        catch
        {
        }
        CameraResourceCounters.SessionClosed();
    }

    /// <summary>
    /// Guard used before touching _capture after the gate is taken. When a failure teardown has set
    /// it to null, it throws CameraUnavailableException that includes the last Windows failure text
    /// if one was recorded.
    /// </summary>
    private void EnsureCaptureAlive()
    {
        if (_capture is null)
        {
            string failure = _lastCaptureFailure;
            throw new CameraUnavailableException(
                string.IsNullOrEmpty(failure)
                    ? "Camera session was torn down (device failure reported by Windows)."
                    : "Camera session was torn down. Windows reported: " + failure,
                new InvalidOperationException("MediaCapture is null after teardown. LastFailure=" + (string.IsNullOrEmpty(failure) ? "(none)" : failure)),
                "CAMERA_UNAVAILABLE");
        }
    }

    /// <summary>
    /// Gate-taking wrapper around the reset, used by the Failed handler, which runs without the
    /// lock.
    /// </summary>
    private async Task<bool> ResetCaptureStateAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            return await ResetCaptureStateNoLockAsync();
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Double-checked initialization. The unlocked check is a fast path, and the check under the
    /// gate stops a second caller from creating a second session. Callers invoke it before taking
    /// the gate themselves, because the semaphore is not reentrant.
    /// </summary>
    private async Task EnsureInitialized()
    {
        if (_initialized) return;

        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_initialized) return;
            if (_disposed) throw new ObjectDisposedException("WebcamDevice");

            // Opens the requested video device for both audio and video capture, with CPU memory
            // preference.
            var settings = new MediaCaptureInitializationSettings
            {
                VideoDeviceId = _id.UniqueId,
                StreamingCaptureMode = StreamingCaptureMode.AudioAndVideo,
                MemoryPreference = MediaCaptureMemoryPreference.Cpu
            };

            // At most two attempts. Only the specific HResult above causes a 400 ms pause and a
            // retry. Trace: attempt 1 fails with it, waits, attempt becomes 2, and a second
            // failure throws CAMERA_RESOURCE_EXHAUSTED with a counters snapshot.
            int attempt = 1;
            while (true)
            {
                try
                {
                    _capture = new MediaCapture();
                    CameraResourceCounters.SessionOpened();
                    await _capture.InitializeAsync(settings).AsTask().ConfigureAwait(false);
                    // The Failed handler is attached only after InitializeAsync succeeds, so a
                    // failed attempt leaves no handler on a disposed session.
                    _capture.Failed += OnCaptureFailed;
                    _initialized = true;
                    _ = LogAudioDeviceAsync(_capture);
                    return;
                }
                catch (Exception ex) when (ex.HResult == unchecked((int)HwMftFailedStartStreamingHresult))
                {
                    DisposeCaptureNoLock();
                    if (attempt == 1)
                    {
                        await Task.Delay(400).ConfigureAwait(false);
                    }
                    else
                    {
                        throw new CameraUnavailableException(
                            "Camera hardware could not start streaming (hardware MFT resources exhausted). Resources: " + CameraResourceCounters.Snapshot(),
                            ex, "CAMERA_RESOURCE_EXHAUSTED");
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    DisposeCaptureNoLock();
                    throw new CameraUnavailableException("Camera access is denied for this app (Windows camera privacy setting).", ex, "CAMERA_PERMISSION_DENIED");
                }
                catch
                {
                    DisposeCaptureNoLock();
                    throw;
                }
                attempt++;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Async void event handler. It reads the event arguments defensively, ignores failures from a
    /// session that is no longer current, tears the session down under the gate and may restart
    /// preview.
    /// </summary>
    private async void OnCaptureFailed(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs)
    {
        uint code = 0u;
        string message = string.Empty;
        try
        {
            code = errorEventArgs?.Code ?? 0u;
            message = errorEventArgs?.Message ?? string.Empty;
        }
        catch
        {
        }

        // Stale sessions are skipped so that a failure from an already replaced session cannot
        // tear down the current one.
        if (!ReferenceEquals(sender, _capture)) return;

        _lastCaptureFailure = string.IsNullOrEmpty(message) ? $"0x{code:X8}" : $"0x{code:X8} {message}";
        // Yields so the teardown does not run inline inside the MediaCapture event callback.
        await Task.Yield();
        // No restart unless preview was wanted before the failure.
        if (!await ResetCaptureStateAsync().ConfigureAwait(false)) return;

        DateTime now = DateTime.UtcNow;
        // Cooldown check. A failure 10 s after the last restart only resets, since 10 s is under
        // 15 s; preview stays down until something starts it explicitly.
        if (now - _lastSelfRestartUtc < SelfRestartCooldown) return;
        _lastSelfRestartUtc = now;
        CameraResourceCounters.SelfRestart();
        try
        {
            // Short pause before reinitializing. Disposal during the pause cancels the restart.
            await Task.Delay(500).ConfigureAwait(false);
            if (_disposed) return;
            // StartLiveViewAsync reinitializes the session because the reset cleared _initialized.
            // Errors are swallowed here, which leaves the device torn down.
            await StartLiveViewAsync().ConfigureAwait(false);
            RaiseCameraReady();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Initializes outside the gate, then under the gate selects a source format, starts a reader
    /// and falls back to the original format once on failure. Any exception tears the whole session
    /// down before rethrowing.
    /// </summary>
    public override async Task StartLiveViewAsync()
    {
        await EnsureInitialized();
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // Calling it while preview is already running does nothing.
            if (_previewing) return;
            EnsureCaptureAlive();
            if (_frameReader is not null)
                await DiscardFrameReaderNoLockAsync();

            // Runs a throwaway photo capture first. Its failure is not fatal; it is only recorded
            // in _lastProbeFailure and added to later error messages.
            await ProbePhotoCaptureAsync();

            MediaFrameSource colorSource = _capture.FrameSources.Values.FirstOrDefault(s => s.Info.SourceKind == MediaFrameSourceKind.Color);
            if (colorSource is null)
                throw new InvalidOperationException("Renk (Color) frame kaynağı bulunamadı.");

            try
            {
                // Refreshes the advertised resolution list from the color source's formats. Errors
                // leave the previous list in place.
                UpdateSupportedResolutions(CaptureResolutionMath.OptionsFromFormats(
                    colorSource.SupportedFormats.Where(f => f.VideoFormat != null).Select(ToFormatInfo)));
            }
            catch (Exception)
            {
            }

            // Both selection methods return the format that was active before they changed it, or
            // null when they changed nothing. That value is the fallback below.
            CaptureResolution requested = CaptureResolution;
            MediaFrameFormat originalFormat = requested.IsAuto
                ? await TrySelectPreferredSourceFormatAsync(colorSource).ConfigureAwait(false)
                : await TrySelectSourceFormatForResolutionAsync(colorSource, requested).ConfigureAwait(false);

            MediaFrameReaderStartStatus status;
            // An exception from starting the reader becomes a failure status only when the format
            // was changed, so the revert can run. Otherwise the exception reaches the outer catch.
            try
            {
                status = await CreateAndStartFrameReaderNoLockAsync(colorSource);
            }
            catch (Exception) when (originalFormat != null)
            {
                status = MediaFrameReaderStartStatus.UnknownFailure;
            }

            // Reverts to the previous format and tries once more, only if the revert itself
            // succeeded within its timeout.
            if (status != MediaFrameReaderStartStatus.Success && originalFormat != null)
            {
                await DiscardFrameReaderNoLockAsync();
                if (await TrySetSourceFormatAsync(colorSource, originalFormat, "geri dönüş").ConfigureAwait(false))
                    status = await CreateAndStartFrameReaderNoLockAsync(colorSource);
            }

            if (status != MediaFrameReaderStartStatus.Success)
            {
                await DiscardFrameReaderNoLockAsync();
                var inner = new InvalidOperationException($"FrameReader start status: {status}");
                string probeNote = string.IsNullOrEmpty(_lastProbeFailure) ? string.Empty : " Photo-probe had also failed: " + _lastProbeFailure + ".";
                // Exclusive-control failure maps to CameraInUseException. Every other status maps
                // to CAMERA_UNAVAILABLE with the resource counters attached.
                if (status == MediaFrameReaderStartStatus.ExclusiveControlNotAvailable)
                    throw new CameraInUseException("Camera is reserved by another app (exclusive control not available)." + probeNote, inner);
                throw new CameraUnavailableException(
                    $"Camera is not available. FrameReader start status: {status}.{probeNote} " + $"Resources: {CameraResourceCounters.Snapshot()}",
                    inner, "CAMERA_UNAVAILABLE");
            }

            _previewing = true;
            _previewIntended = true;
            // Ensures the first five preview frames after a start get a mean-color sample.
            _previewFramesToLog = 5;
        }
        catch
        {
            // Any failure resets the session, so the next start reinitializes from scratch.
            await ResetCaptureStateNoLockAsync();
            throw;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Adds one encode duration to the shared totals, converting it to whole microseconds. The
    /// maximum is raised with a compare-and-swap loop. Example: stored 3000 and us 5000 stores
    /// 5000; if another thread had already stored 6000, seen is 6000 and the loop ends because 5000
    /// is not greater.
    /// </summary>
    private static void RecordPreviewEncode(double ms)
    {
        long us = (long)(ms * 1000);
        Interlocked.Increment(ref _prevEncCount);
        Interlocked.Add(ref _prevEncTotalUs, us);
        long prev = Interlocked.Read(in _prevEncMaxUs);
        while (us > prev)
        {
            long seen = Interlocked.CompareExchange(ref _prevEncMaxUs, us, prev);
            if (seen == prev) break;
            prev = seen;
        }
    }

    /// <summary>
    /// Resets each aggregate to zero and returns the drained values in milliseconds. Example: n=4
    /// and total=20000 µs gives avg 5 ms. With n=0 the average is 0.
    /// </summary>
    private static (long n, double avgMs, double maxMs) TakePreviewEncodeStats()
    {
        long n = Interlocked.Exchange(ref _prevEncCount, 0);
        long total = Interlocked.Exchange(ref _prevEncTotalUs, 0);
        long max = Interlocked.Exchange(ref _prevEncMaxUs, 0);
        return (n, n > 0 ? total / 1000.0 / n : 0, max / 1000.0);
    }

    /// <summary>
    /// Converts to Bgra8 premultiplied when needed and copies the pixels into a tightly packed
    /// array with 4 bytes per pixel. Example: 640x480 gives 1,228,800 bytes.
    /// </summary>
    private static byte[] SoftwareBitmapToByteArray(SoftwareBitmap sb)
    {
        if (sb.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
            sb.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
        {
            sb = SoftwareBitmap.Convert(sb, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
        }

        int w = sb.PixelWidth;
        int h = sb.PixelHeight;
        int stride = w * 4;
        var bytes = new byte[h * stride];
        sb.CopyToBuffer(bytes.AsBuffer());
        return bytes;
    }

    /// <summary>
    /// Encodes a preview frame to JPEG in memory. It scales only when both targets are positive and
    /// differ from the source size. Timing is recorded in finally, so failed encodes also count.
    /// </summary>
    private async Task<byte[]> SoftwareBitmap2JPGEncodedBytes(SoftwareBitmap sbToUse, int scaledWidth = 0, int scaledHeight = 0)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            using var stream = new InMemoryRandomAccessStream();
            BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, stream);
            encoder.SetSoftwareBitmap(sbToUse);
            // Fant interpolation is set only when a resize actually happens.
            if (scaledWidth > 0 && scaledHeight > 0 &&
                (scaledWidth != sbToUse.PixelWidth || scaledHeight != sbToUse.PixelHeight))
            {
                encoder.BitmapTransform.ScaledWidth = (uint)scaledWidth;
                encoder.BitmapTransform.ScaledHeight = (uint)scaledHeight;
                encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Fant;
            }
            await encoder.FlushAsync();

            // Reads the encoded bytes back from offset 0 of the stream.
            var bytes = new byte[stream.Size];
            using var reader = new DataReader(stream.GetInputStreamAt(0));
            await reader.LoadAsync((uint)stream.Size);
            reader.ReadBytes(bytes);
            return bytes;
        }
        finally
        {
            sw.Stop();
            RecordPreviewEncode(sw.Elapsed.TotalMilliseconds);
        }
    }

    /// <summary>
    /// Builds and logs one capture_pipeline_probe telemetry event describing a photo. The whole
    /// method swallows exceptions, so telemetry problems cannot fail a capture.
    /// </summary>
    private void EmitCapturePipelineProbe(byte[] payload, int srcW, int srcH, long msStopPreview, long msCapture, long msRestart, CamDiagSample diag)
    {
        try
        {
            int photoMaxW = 0;
            int photoMaxH = 0;
            int photoModeCount = 0;
            try
            {
                // Finds the largest photo mode by pixel area, counting only image encoding
                // entries.
                IReadOnlyList<IMediaEncodingProperties> modes = _capture?.VideoDeviceController?.GetAvailableMediaStreamProperties(MediaStreamType.Photo);
                if (modes != null)
                {
                    foreach (IMediaEncodingProperties mode in modes)
                    {
                        if (mode is ImageEncodingProperties image)
                        {
                            photoModeCount++;
                            // Areas are compared as long to avoid int overflow on large sensors.
                            if ((long)image.Width * image.Height > (long)photoMaxW * photoMaxH)
                            {
                                photoMaxW = (int)image.Width;
                                photoMaxH = (int)image.Height;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Encode stats are drained before the telemetry check, so they reset even when no
            // telemetry service is registered.
            var encStats = TakePreviewEncodeStats();
            IAppTelemetry telemetry = ServiceHelper.GetService<IAppTelemetry>();
            if (telemetry is null) return;

            // Three-state text: "A" for auto, "M" for manual, "?" when the control could not be
            // read.
            string wbAuto = diag.WbAuto is bool wb ? (wb ? "A" : "M") : "?";
            string expAuto = diag.ExpAuto is bool exp ? (exp ? "A" : "M") : "?";
            string photoMean = diag.PhotoMean is { } pm ? $"{pm.Item1},{pm.Item2},{pm.Item3}" : "";
            // R/B ratio rounded to three decimals, or -1 when no photo mean was measured.
            double photoRatio = diag.PhotoMean is { } pmr ? Math.Round(Ratio(pmr), 3) : -1d;
            string prevMean = diag.PreviewMean is { } vm ? $"{vm.Item1},{vm.Item2},{vm.Item3}" : "";
            double prevRatio = diag.PreviewMean is { } vmr ? Math.Round(Ratio(vmr), 3) : -1d;

            telemetry.Log("capture_pipeline_probe", new (string, object)[]
            {
                ("probe_build", "diag3"),
                ("photo_source", diag.PhotoSource ?? ""),
                ("preview_stream", diag.PreviewStream ?? ""),
                ("wb_auto", wbAuto),
                ("wb_value", diag.WbValue ?? -1d),
                ("exp_auto", expAuto),
                ("photo_mean_rgb", photoMean),
                ("photo_rb_ratio", photoRatio),
                ("prev_mean_rgb", prevMean),
                ("prev_rb_ratio", prevRatio),
                ("prev_mean_age_ms", Math.Round(diag.PreviewMeanAgeMs)),
                ("src_w", srcW),
                ("src_h", srcH),
                ("src_bytes", payload?.Length ?? 0),
                ("src_has_icc", HasJpegMarker(payload, "ICC_PROFILE")),
                ("src_has_exif", HasJpegMarker(payload, "Exif")),
                ("photo_max_w", photoMaxW),
                ("photo_max_h", photoMaxH),
                ("photo_mode_count", photoModeCount),
                ("reencode_bypassed", true),
                ("ms_stop_preview", msStopPreview),
                ("ms_capture", msCapture),
                ("ms_restart_preview", msRestart),
                ("prev_enc_n", encStats.n),
                ("prev_enc_avg_ms", Math.Round(encStats.avgMs, 2)),
                ("prev_enc_max_ms", Math.Round(encStats.maxMs, 2))
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Plain byte search for an ASCII string within the first 64 KiB of the payload. Example:
    /// "Exif" with 100 bytes of data checks starts 0 through 96. Null, tiny or empty inputs return
    /// false.
    /// </summary>
    private static bool HasJpegMarker(byte[] data, string ascii)
    {
        if (data is null || data.Length < 4 || string.IsNullOrEmpty(ascii)) return false;
        int end = Math.Min(data.Length, 64 * 1024);
        int n = ascii.Length;
        for (int i = 0; i + n <= end; i++)
        {
            int j = 0;
            while (j < n && data[i + j] == (byte)ascii[j]) j++;
            if (j == n) return true;
        }
        return false;
    }

    /// <summary>
    /// Short text for stream properties: subtype, size and fps for video, subtype and size for
    /// images. Null gives a fixed placeholder.
    /// </summary>
    private static string DescribeProps(IMediaEncodingProperties p) => p switch
    {
        VideoEncodingProperties v => $"{v.Subtype} {v.Width}x{v.Height}@{Fps(v.FrameRate):0.#}",
        ImageEncodingProperties i => $"{i.Subtype} {i.Width}x{i.Height}",
        null => "yok",
        _ => p.Type
    };

    /// <summary>
    /// Frames per second as numerator over denominator. Example: 30000/1001 is about 29.97. A null
    /// ratio or zero denominator yields 0.
    /// </summary>
    private static double Fps(MediaRatio r)
    {
        if (r is not null && r.Denominator != 0u)
            return (double)r.Numerator / r.Denominator;
        return 0d;
    }

    /// <summary>
    /// On error it returns "?" plus the exception type name instead of throwing.
    /// </summary>
    private string DescribeStream(MediaStreamType type)
    {
        try
        {
            return DescribeProps(_capture?.VideoDeviceController?.GetMediaStreamProperties(type));
        }
        catch (Exception ex)
        {
            return "?" + ex.GetType().Name;
        }
    }

    private string DescribeStreams() =>
        $"akış preview={DescribeStream(MediaStreamType.VideoPreview)} record={DescribeStream(MediaStreamType.VideoRecord)} photo={DescribeStream(MediaStreamType.Photo)}";

    /// <summary>
    /// Conditional like Log, and it runs once per instance because of _capsLogged.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("DEVICELOG")]
    private void LogStreamCapabilities()
    {
        if (_capsLogged) return;
        _capsLogged = true;
        VideoDeviceController vdc = _capture?.VideoDeviceController;
        if (vdc is null) return;
        foreach (MediaStreamType type in new[] { MediaStreamType.VideoPreview, MediaStreamType.VideoRecord, MediaStreamType.Photo })
        {
            try
            {
                var modes = vdc.GetAvailableMediaStreamProperties(type).Select(DescribeProps).Distinct().ToList();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Returns null Auto and null Value when the control is missing or unsupported. Auto is set
    /// only when auto mode is supported and TryGetAuto succeeds, and Value only when TryGetValue
    /// succeeds. Any exception gives (null, null).
    /// </summary>
    private static (bool? Auto, double? Value) ReadControl(Func<MediaDeviceControl> get)
    {
        try
        {
            MediaDeviceControl control = get();
            if (control?.Capabilities is null || !control.Capabilities.Supported)
                return (null, null);
            bool? auto = control.Capabilities.AutoModeSupported && control.TryGetAuto(out bool isAuto) ? isAuto : null;
            double? value = control.TryGetValue(out double v) ? v : null;
            return (auto, value);
        }
        catch
        {
            return (null, null);
        }
    }

    /// <summary>
    /// Compact control summary in the form "mode:value[min..max d=default]", for example
    /// "A:5000[2800..6500 d=4600]". "M!" means auto mode is not supported, and "-" means the
    /// control is unsupported.
    /// </summary>
    private static string DescribeControl(Func<MediaDeviceControl> get)
    {
        try
        {
            MediaDeviceControl control = get();
            MediaDeviceControlCapabilities caps = control?.Capabilities;
            if (caps is null || !caps.Supported) return "-";
            string mode = !caps.AutoModeSupported ? "M!" : control.TryGetAuto(out bool auto) ? (auto ? "A" : "M") : "?";
            string value = control.TryGetValue(out double v) ? v.ToString("0.##") : "?";
            return $"{mode}:{value}[{caps.Min:0.##}..{caps.Max:0.##} d={caps.Default:0.##}]";
        }
        catch (Exception ex)
        {
            return "?" + ex.GetType().Name;
        }
    }

    /// <summary>
    /// Joins the generic and specialized white balance and exposure readings with the other image
    /// controls. Each specialized read has its own try so one failure does not drop the rest.
    /// </summary>
    private string DescribeControls()
    {
        VideoDeviceController vdc = _capture?.VideoDeviceController;
        if (vdc is null) return "kontrol=yok";

        var sb = new StringBuilder();
        sb.Append("WB=").Append(DescribeControl(() => vdc.WhiteBalance));
        try
        {
            WhiteBalanceControl wb = vdc.WhiteBalanceControl;
            sb.Append(" WBctl=").Append(wb.Supported ? $"{wb.Preset}/{wb.Value}K" : "-");
        }
        catch (Exception ex)
        {
            sb.Append(" WBctl=?").Append(ex.GetType().Name);
        }
        sb.Append(" EXP=").Append(DescribeControl(() => vdc.Exposure));
        try
        {
            ExposureControl exp = vdc.ExposureControl;
            sb.Append(" EXPctl=").Append(exp.Supported ? $"{(exp.Auto ? "A" : "M")}:{exp.Value.TotalMilliseconds:0.##}ms" : "-");
        }
        catch (Exception ex)
        {
            sb.Append(" EXPctl=?").Append(ex.GetType().Name);
        }
        sb.Append(" Bri=").Append(DescribeControl(() => vdc.Brightness));
        sb.Append(" Con=").Append(DescribeControl(() => vdc.Contrast));
        sb.Append(" Hue=").Append(DescribeControl(() => vdc.Hue));
        sb.Append(" BLC=").Append(DescribeControl(() => vdc.BacklightCompensation));
        sb.Append(" Focus=").Append(DescribeControl(() => vdc.Focus));
        try
        {
            sb.Append(" PLF=").Append(vdc.TryGetPowerlineFrequency(out PowerlineFrequency plf) ? plf.ToString() : "?");
        }
        catch
        {
            sb.Append(" PLF=?");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Averages colors on a sparse grid with step = min(w,h)/64, but at least 1. Example: 1920x1080
    /// gives step 16, so 120 columns by 68 rows = 8160 samples. Bytes are read as B,G,R and
    /// returned as (R,G,B).
    /// </summary>
    private static (int, int, int) MeanColor(SoftwareBitmap sb)
    {
        byte[] bytes = SoftwareBitmapToByteArray(sb);
        int w = sb.PixelWidth;
        int h = sb.PixelHeight;
        int stride = w * 4;
        int step = Math.Max(1, Math.Min(w, h) / 64);
        long r = 0, g = 0, b = 0, count = 0;
        for (int y = 0; y < h; y += step)
        {
            int row = y * stride;
            for (int x = 0; x < w; x += step)
            {
                int o = row + x * 4;
                b += bytes[o];
                g += bytes[o + 1];
                r += bytes[o + 2];
                count++;
            }
        }
        if (count != 0)
            return ((int)(r / count), (int)(g / count), (int)(b / count));
        return (0, 0, 0);
    }

    /// <summary>
    /// Red over blue. Example: (120,110,100) gives 1.2. Zero blue returns 0 instead of dividing.
    /// </summary>
    private static double Ratio((int, int, int) m) => m.Item3 != 0 ? (double)m.Item1 / m.Item3 : 0d;

    /// <summary>
    /// Formats a mean with its R/B ratio, or a fixed placeholder when nothing was measured.
    /// </summary>
    private static string Rgb((int, int, int)? m)
    {
        if (m is not { } v) return "(ölçülmedi)";
        return $"({v.Item1},{v.Item2},{v.Item3}) R/B={Ratio(v):0.00}";
    }

    /// <summary>
    /// Conditional like Log, and it runs once per instance because of _sourceFormatsLogged.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("DEVICELOG")]
    private void LogFrameSourceFormat(MediaFrameSource source)
    {
        try
        {
            var current = source.CurrentFormat;
            if (_sourceFormatsLogged) return;
            _sourceFormatsLogged = true;
            var formats = source.SupportedFormats
                .Select(x => $"{x.Subtype} {x.VideoFormat?.Width}x{x.VideoFormat?.Height}@{Fps(x.FrameRate):0.#}")
                .Distinct()
                .ToList();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns the last preview mean and its age in milliseconds, or (null, -1) if no sample has
    /// been taken yet.
    /// </summary>
    private ((int, int, int)? Mean, double AgeMs) PreviewMeanSnapshot()
    {
        if (_lastPreviewMeanAt == DateTime.MinValue)
            return (null, -1d);
        return (_lastPreviewMean, (DateTime.UtcNow - _lastPreviewMeanAt).TotalMilliseconds);
    }

    public override IReadOnlyList<CaptureResolution> SupportedCaptureResolutions => Volatile.Read(ref _supportedResolutions);

    /// <summary>
    /// Live-view quality levels are derived from the long edge of the resolution actually being
    /// delivered.
    /// </summary>
    public override IReadOnlyList<LiveViewQuality> SupportedLiveViewQualities =>
        CaptureResolutionMath.EffectiveLevels(ActiveCaptureResolution.LongEdge);

    /// <summary>
    /// Auto always counts as applying to video. For an explicit choice it is true only when the
    /// record stream's size equals the active resolution; any error answers false.
    /// </summary>
    public override bool CaptureResolutionAppliesToVideo
    {
        get
        {
            if (CaptureResolution.IsAuto) return true;
            try
            {
                CaptureResolution active = ActiveCaptureResolution;
                if (active.IsAuto) return false;
                var record = _capture?.VideoDeviceController?.GetMediaStreamProperties(MediaStreamType.VideoRecord) as VideoEncodingProperties;
                return record is not null && record.Width == active.Width && record.Height == active.Height;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Raises the format-changed event only when the contents of the list actually differ.
    /// </summary>
    private void UpdateSupportedResolutions(IReadOnlyList<CaptureResolution> list)
    {
        if (Volatile.Read(ref _supportedResolutions).SequenceEqual(list)) return;
        Volatile.Write(ref _supportedResolutions, list);
        RaiseCaptureFormatChanged();
    }

    /// <summary>
    /// A format with no video description maps to 0x0.
    /// </summary>
    private static CaptureResolutionMath.FrameFormatInfo ToFormatInfo(MediaFrameFormat f) =>
        new CaptureResolutionMath.FrameFormatInfo((int)(f.VideoFormat?.Width ?? 0u), (int)(f.VideoFormat?.Height ?? 0u), f.Subtype, Fps(f.FrameRate));

    /// <summary>
    /// Restarts preview only when it is running and no recording is active. Otherwise the new
    /// resolution takes effect at the next start.
    /// </summary>
    protected override async Task OnCaptureResolutionChangedAsync()
    {
        if (!_previewing) return;
        if (_recording) return;
        await StopLiveViewAsync().ConfigureAwait(false);
        await StartLiveViewAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Same return contract as the preferred selection: the previous format when a change was
    /// applied, null when nothing changed. It falls back to the preferred selection when formats
    /// cannot be read, no format matches the request, or setting the chosen one fails.
    /// </summary>
    private async Task<MediaFrameFormat> TrySelectSourceFormatForResolutionAsync(MediaFrameSource source, CaptureResolution requested)
    {
        MediaFrameFormat current;
        List<MediaFrameFormat> formats;
        try
        {
            current = source.CurrentFormat;
            formats = source.SupportedFormats.Where(f => f.VideoFormat != null).ToList();
        }
        catch (Exception)
        {
            return await TrySelectPreferredSourceFormatAsync(source).ConfigureAwait(false);
        }

        int? index = CaptureResolutionMath.PickFormatIndex(formats.Select(ToFormatInfo).ToList(), requested);
        if (index is not int i)
            return await TrySelectPreferredSourceFormatAsync(source).ConfigureAwait(false);

        MediaFrameFormat target = formats[i];
        // The current mode already matches, so no change is made and there is nothing to revert.
        if (current?.VideoFormat != null && SameMode(current, target))
            return null;

        if (await TrySetSourceFormatAsync(source, target, $"istenen {CaptureResolutionMath.ToValue(requested)}: kaynak {DescribeFormat(current)} →").ConfigureAwait(false))
            return current;

        return await TrySelectPreferredSourceFormatAsync(source).ConfigureAwait(false);
    }

    /// <summary>
    /// Two formats count as the same mode when width and height match, subtypes match
    /// case-insensitively and frame rates differ by less than 0.5. So 29.97 and 30 fps are equal.
    /// </summary>
    private static bool SameMode(MediaFrameFormat a, MediaFrameFormat b) =>
        a.VideoFormat?.Width == b.VideoFormat?.Width &&
        a.VideoFormat?.Height == b.VideoFormat?.Height &&
        string.Equals(a.Subtype, b.Subtype, StringComparison.OrdinalIgnoreCase) &&
        Math.Abs(Fps(a.FrameRate) - Fps(b.FrameRate)) < 0.5;

    /// <summary>
    /// Subtype preference: MJPG, then NV12, then YUY2, then anything else.
    /// </summary>
    private static int SubtypeRank(string subtype) => (subtype ?? "").ToUpperInvariant() switch
    {
        "MJPG" => 0,
        "NV12" => 1,
        "YUY2" => 2,
        _ => 3
    };

    /// <summary>
    /// Eligible modes fit within 1920x1080 and run at least 15 fps. Example: 1280x720@10 and
    /// 2560x1440@30 both fail.
    /// </summary>
    private static bool IsEligibleMode(uint w, uint h, double fps) =>
        w <= PreferredMaxWidth && h <= PreferredMaxHeight && fps >= 15d;

    /// <summary>
    /// Orders eligible formats by largest area, then subtype rank, then frame rates of 30 or below
    /// before higher ones, then higher fps. Example: among 1920x1080 MJPG@60, MJPG@30 and NV12@30,
    /// MJPG@30 wins.
    /// </summary>
    private static MediaFrameFormat PickPreferredFormat(IEnumerable<MediaFrameFormat> formats) =>
        formats
            .Where(f => f.VideoFormat != null && IsEligibleMode(f.VideoFormat.Width, f.VideoFormat.Height, Fps(f.FrameRate)))
            .OrderByDescending(f => (long)f.VideoFormat.Width * f.VideoFormat.Height)
            .ThenBy(f => SubtypeRank(f.Subtype))
            .ThenBy(f => Fps(f.FrameRate) > 30d ? 1 : 0)
            .ThenByDescending(f => Fps(f.FrameRate))
            .FirstOrDefault();

    private static string DescribeFormat(MediaFrameFormat f) =>
        f is null ? "yok" : $"{f.Subtype} {f.VideoFormat?.Width}x{f.VideoFormat?.Height}@{Fps(f.FrameRate):0.#}";

    /// <summary>
    /// Upgrades the source only when the current width is below 1280, and only to a strictly larger
    /// area. Example: at 640x480 it sets 1920x1080 and returns the 640x480 format. At 1280x720 it
    /// returns null and leaves the source alone.
    /// </summary>
    private async Task<MediaFrameFormat> TrySelectPreferredSourceFormatAsync(MediaFrameSource source)
    {
        MediaFrameFormat current;
        try
        {
            current = source.CurrentFormat;
        }
        catch (Exception)
        {
            return null;
        }

        uint currentW = current?.VideoFormat?.Width ?? 0u;
        uint currentH = current?.VideoFormat?.Height ?? 0u;
        if (current is null || currentW >= PreferredMinWidth) return null;

        MediaFrameFormat preferred;
        try
        {
            preferred = PickPreferredFormat(source.SupportedFormats);
        }
        catch (Exception)
        {
            return null;
        }

        // Areas are compared as ulong so large sizes cannot overflow.
        if (preferred?.VideoFormat is null ||
            (ulong)preferred.VideoFormat.Width * preferred.VideoFormat.Height <= (ulong)currentW * currentH)
            return null;

        return await TrySetSourceFormatAsync(source, preferred, "kaynak " + DescribeFormat(current) + " →").ConfigureAwait(false) ? current : null;
    }

    /// <summary>
    /// Waits at most SetFormatTimeout and reports success as a bool. A timeout only stops the
    /// waiting; the native call is not cancelled.
    /// </summary>
    private async Task<bool> TrySetSourceFormatAsync(MediaFrameSource source, MediaFrameFormat format, string logPrefix)
    {
        try
        {
            await source.SetFormatAsync(format).AsTask().WaitAsync(SetFormatTimeout).ConfigureAwait(false);
            return true;
        }
        catch (TimeoutException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Asks for Bgra8 output first. If that is not supported, it recreates the reader in the
    /// source's native format, and the frame handlers convert later. _frameReader is assigned
    /// before StartAsync so the first FrameArrived passes the reference check. Each creation is
    /// counted, and discard balances the count.
    /// </summary>
    private async Task<MediaFrameReaderStartStatus> CreateAndStartFrameReaderNoLockAsync(MediaFrameSource colorSource)
    {
        _frameReader = await _capture.CreateFrameReaderAsync(colorSource, MediaEncodingSubtypes.Bgra8);
        CameraResourceCounters.PreviewReaderOpened();
        _frameReader.FrameArrived += OnFrameArrived;
        MediaFrameReaderStartStatus status = await _frameReader.StartAsync();
        if (status == MediaFrameReaderStartStatus.OutputFormatNotSupported)
        {
            await DiscardFrameReaderNoLockAsync();
            _frameReader = await _capture.CreateFrameReaderAsync(colorSource);
            CameraResourceCounters.PreviewReaderOpened();
            _frameReader.FrameArrived += OnFrameArrived;
            status = await _frameReader.StartAsync();
        }
        return status;
    }

    /// <summary>
    /// True when the device lists image-encoding photo modes. When that cannot be determined, it
    /// defaults to true.
    /// </summary>
    private bool HasDedicatedPhotoPin()
    {
        try
        {
            return _capture?.VideoDeviceController?
                .GetAvailableMediaStreamProperties(MediaStreamType.Photo)?
                .Any(p => p is ImageEncodingProperties) ?? true;
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// Compares photo and preview stream areas. It defaults to true when either size is unknown or
    /// reading fails.
    /// </summary>
    private bool PhotoStreamLargerThanPreview()
    {
        try
        {
            VideoDeviceController vdc = _capture?.VideoDeviceController;
            if (vdc is null) return true;
            var preview = vdc.GetMediaStreamProperties(MediaStreamType.VideoPreview) as VideoEncodingProperties;
            var (photoW, photoH) = vdc.GetMediaStreamProperties(MediaStreamType.Photo) switch
            {
                VideoEncodingProperties v => ((long)v.Width, (long)v.Height),
                ImageEncodingProperties i => ((long)i.Width, (long)i.Height),
                _ => (0L, 0L)
            };
            if (preview is null || photoW == 0L) return true;
            return photoW * photoH > (long)preview.Width * preview.Height;
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// Cancellable JPEG encode with an explicit ImageQuality value.
    /// </summary>
    private static async Task<byte[]> EncodeJpegAsync(SoftwareBitmap sb, float quality, CancellationToken ct)
    {
        using var stream = new InMemoryRandomAccessStream();
        var properties = new BitmapPropertySet
        {
            { "ImageQuality", new BitmapTypedValue(quality, PropertyType.Single) }
        };
        BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, stream, properties).AsTask(ct).ConfigureAwait(false);
        encoder.SetSoftwareBitmap(sb);
        await encoder.FlushAsync().AsTask(ct).ConfigureAwait(false);

        var bytes = new byte[stream.Size];
        using var reader = new DataReader(stream.GetInputStreamAt(0));
        await reader.LoadAsync((uint)stream.Size).AsTask(ct).ConfigureAwait(false);
        reader.ReadBytes(bytes);
        return bytes;
    }

    /// <summary>
    /// Encodes the newest preview frame as a photo. It tries up to four times, 40 ms apart, so
    /// about 120 ms of waiting at most. Any failure except cancellation returns null so the caller
    /// falls back to the photo pin.
    /// </summary>
    private async Task<(byte[] Jpeg, int Width, int Height, (int, int, int) Mean)?> TryCaptureFromLiveStreamAsync(CancellationToken ct)
    {
        MediaFrameReader reader = _frameReader;
        if (reader is null) return null;

        MediaFrameReference frame = null;
        SoftwareBitmap surfaceCopy = null;
        SoftwareBitmap converted = null;
        try
        {
            for (int attempt = 0; attempt < 4 && frame is null; attempt++)
            {
                if (attempt > 0)
                    await Task.Delay(40, ct).ConfigureAwait(false);
                try
                {
                    frame = reader.TryAcquireLatestFrame();
                }
                catch
                {
                    frame = null;
                }
            }

            VideoMediaFrame video = frame?.VideoMediaFrame;
            if (video is null) return null;

            SoftwareBitmap bitmap = video.SoftwareBitmap;
            // A frame backed only by a GPU surface is copied into a SoftwareBitmap first.
            if (bitmap is null && video.Direct3DSurface is not null)
            {
                surfaceCopy = await SoftwareBitmap.CreateCopyFromSurfaceAsync(video.Direct3DSurface, BitmapAlphaMode.Premultiplied).AsTask(ct).ConfigureAwait(false);
                bitmap = surfaceCopy;
            }
            if (bitmap is null) return null;

            SoftwareBitmap sbToUse = bitmap;
            // Converts only non-Bgra8 or straight-alpha bitmaps. Bgra8 bitmaps with premultiplied
            // or ignored alpha are encoded as they are.
            if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || bitmap.BitmapAlphaMode == BitmapAlphaMode.Straight)
            {
                converted = SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                sbToUse = converted;
            }

            byte[] jpeg = await EncodeJpegAsync(sbToUse, LivePhotoJpegQuality, ct).ConfigureAwait(false);
            return (jpeg, sbToUse.PixelWidth, sbToUse.PixelHeight, MeanColor(sbToUse));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            // The intermediate bitmaps and the frame are always released here, including on early
            // return.
            converted?.Dispose();
            surfaceCopy?.Dispose();
            frame?.Dispose();
        }
    }

    /// <summary>
    /// Coalescer worker for one preview frame. Requests from a replaced reader are dropped. It
    /// enforces a 100 ms budget measured from start, checked at three points, and discards frames
    /// that exceed it.
    /// </summary>
    private async Task ProcessUpdatePreviewCoalescerAsync(UpdatePreviewRequest request, CancellationToken token)
    {
        if (!ReferenceEquals(request.sender, _frameReader)) return;

        long timestampUs = 0L;
        DateTime startedAt = DateTime.UtcNow;
        MediaFrameReference frame;
        SoftwareBitmap surfaceCopy = null;
        SoftwareBitmap converted = null;
        try
        {
            frame = request.sender.TryAcquireLatestFrame();
        }
        catch
        {
            return;
        }

        try
        {
            if ((DateTime.UtcNow - startedAt).TotalMilliseconds > 100d) return;
            if (frame is null) return;

            // SystemRelativeTime is converted to microseconds. Example: 12.5 s becomes 12,500,000.
            // A missing or zero time leaves 0.
            if (frame.SystemRelativeTime is TimeSpan relative && relative.Ticks > 0L)
                timestampUs = (long)(relative.TotalMilliseconds * 1000d);

            if ((DateTime.UtcNow - startedAt).TotalMilliseconds > 100d) return;

            VideoMediaFrame video = frame.VideoMediaFrame;
            if (video is null) return;

            SoftwareBitmap bitmap = video.SoftwareBitmap;
            if (bitmap is null && video.Direct3DSurface is not null)
                bitmap = surfaceCopy = await SoftwareBitmap.CreateCopyFromSurfaceAsync(video.Direct3DSurface, BitmapAlphaMode.Premultiplied);
            if (bitmap is null) return;

            // Converts only when the bitmap is not already Bgra8 premultiplied. The converted copy
            // is tracked for disposal.
            SoftwareBitmap bgra = bitmap.BitmapPixelFormat == BitmapPixelFormat.Bgra8 && bitmap.BitmapAlphaMode == BitmapAlphaMode.Premultiplied
                ? bitmap
                : converted = SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

            DateTime convertedAt = DateTime.UtcNow;
            int width = bgra.PixelWidth;
            int height = bgra.PixelHeight;
            if ((convertedAt - startedAt).TotalMilliseconds > 100d) return;

            bool logThisFrame = _previewFramesToLog > 0;
            if (logThisFrame)
                _previewFramesToLog = _previewFramesToLog - 1;

            // Frames over 2.2 megapixels are sampled every 60th frame, smaller ones every 10th.
            // Example: 1920x1200 = 2,304,000 uses 60, and 1920x1080 = 2,073,600 uses 10. The first
            // frames after a start are sampled as well.
            int meanEvery = (long)width * height > 2200000L ? 60 : 10;
            int frameNo = ++_previewMeanCounter;
            if (logThisFrame || frameNo % meanEvery == 0)
            {
                try
                {
                    _lastPreviewMean = MeanColor(bgra);
                    _lastPreviewMeanAt = DateTime.UtcNow;
                }
                catch
                {
                }
            }

            // Reports the size actually delivered, so the active resolution follows the reader
            // rather than the request.
            ReportActiveCaptureResolution(width, height);
            // Scales to the current live-view quality before encoding.
            var (scaledWidth, scaledHeight) = CaptureResolutionMath.FitPreview(width, height, LiveViewQuality);
            byte[] jpeg = await SoftwareBitmap2JPGEncodedBytes(bgra, scaledWidth, scaledHeight);
            // Mirror flags travel with the frame as metadata; the pixels themselves are not
            // flipped.
            RaisePreviewFrameReady(new PreviewFrame(jpeg, scaledWidth, scaledHeight, timestampUs, 0,
                _previewMirror == PreviewMirrorMode.MirrorHorizontal,
                _previewMirror == PreviewMirrorMode.MirrorVertical, 0));
        }
        finally
        {
            converted?.Dispose();
            surfaceCopy?.Dispose();
            frame?.Dispose();
        }
    }

    /// <summary>
    /// Runs on the reader's event thread. It ignores stale readers and posts at most one request
    /// per 105 ms, which is about 9.5 fps. Frames in between are not acquired here.
    /// </summary>
    private void OnFrameArrived(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
    {
        if (!ReferenceEquals(sender, _frameReader)) return;
        if ((DateTime.UtcNow - dtLastFrameSent).TotalMilliseconds < 105d) return;
        dtLastFrameSent = DateTime.UtcNow;
        _updatePreviewCoalescer.Post(new UpdatePreviewRequest(sender, args));
    }

    /// <summary>
    /// Discards the reader and clears the intent so failure recovery will not restart preview. The
    /// session stays open.
    /// </summary>
    public override async Task StopLiveViewAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            await DiscardFrameReaderNoLockAsync();
            _previewIntended = false;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Captures a JPEG into a throwaway stream to exercise the photo path. On timeout the native
    /// call keeps running, so the stream is disposed when it finishes rather than here. Other
    /// failures are only recorded. The caller holds the gate.
    /// </summary>
    private async Task ProbePhotoCaptureAsync()
    {
        _lastProbeFailure = null;
        if (_capture is null) return;

        CameraResourceCounters.ProbeRun();
        var testStream = new InMemoryRandomAccessStream();
        bool orphaned = false;
        Task probeTask = null;
        try
        {
            try
            {
                probeTask = _capture.CapturePhotoToStreamAsync(ImageEncodingProperties.CreateJpeg(), testStream).AsTask();
                await probeTask.WaitAsync(ProbeTimeout).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                orphaned = true;
                _lastProbeFailure = $"timeout after {ProbeTimeout.TotalSeconds:0}s";
                CameraResourceCounters.ProbeFailed();
                CameraResourceCounters.OrphanedProbe();
                probeTask?.ContinueWith(t =>
                {
                    _ = t.Exception;
                    try
                    {
                        testStream.Dispose();
                    }
                    catch
                    {
                    }
                }, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                _lastProbeFailure = $"{ex.GetType().Name} 0x{(uint)ex.HResult:X8}";
                CameraResourceCounters.ProbeFailed();
            }
        }
        finally
        {
            if (!orphaned)
            {
                try
                {
                    testStream.Dispose();
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Clears _previewing and the field first, then stops the old reader with a 5 s limit. On
    /// timeout, disposal and the closed count move into a continuation on the stop task. Each path
    /// counts the reader closed once.
    /// </summary>
    private async Task DiscardFrameReaderNoLockAsync()
    {
        _previewing = false;
        MediaFrameReader reader = _frameReader;
        if (reader is null) return;
        _frameReader = null;

        Task stopTask = null;
        try
        {
            stopTask = reader.StopAsync().AsTask();
            await stopTask.WaitAsync(ReaderStopTimeout).ConfigureAwait(false);
            try
            {
                reader.Dispose();
            }
            catch
            {
            }
            CameraResourceCounters.PreviewReaderClosed();
        }
        catch (TimeoutException)
        {
            CameraResourceCounters.OrphanedReaderStop();
            stopTask?.ContinueWith(t =>
            {
                _ = t.Exception;
                try
                {
                    reader.Dispose();
                }
                catch
                {
                }
                CameraResourceCounters.PreviewReaderClosed();
            }, TaskScheduler.Default);
        }
        catch
        {
            try
            {
                reader.Dispose();
            }
            catch
            {
            }
            CameraResourceCounters.PreviewReaderClosed();
        }
    }

    /// <summary>
    /// Restarts the same reader that TakePhotoAsync stopped. If restarting fails or throws, the
    /// reader is discarded so preview state stays consistent.
    /// </summary>
    private async Task<bool> TryRestorePreviewNoLockAsync()
    {
        if (_frameReader is null)
        {
            _previewing = false;
            return false;
        }

        try
        {
            if (await _frameReader.StartAsync().AsTask().ConfigureAwait(false) == MediaFrameReaderStartStatus.Success)
            {
                _previewing = true;
                _previewFramesToLog = 5;
                return true;
            }
            await DiscardFrameReaderNoLockAsync().ConfigureAwait(false);
            return false;
        }
        catch (Exception)
        {
            await DiscardFrameReaderNoLockAsync().ConfigureAwait(false);
            return false;
        }
    }

    /// <summary>
    /// Runs outside the gate after an orphaned capture. It waits 500 ms, then whatever remains of
    /// the cooldown. Example: last restart 5 s ago means a further 10 s wait. It gives up if
    /// disposal happened, preview is no longer wanted, or preview was restarted during the wait.
    /// </summary>
    private async Task RestartPreviewAfterOrphanAsync()
    {
        try
        {
            await Task.Delay(500).ConfigureAwait(false);
            if (_disposed || !_previewIntended) return;

            TimeSpan wait = SelfRestartCooldown - (DateTime.UtcNow - _lastSelfRestartUtc);
            if (wait > TimeSpan.Zero)
            {
                await Task.Delay(wait).ConfigureAwait(false);
                if (_disposed || !_previewIntended) return;
                if (_previewing) return;
            }

            _lastSelfRestartUtc = DateTime.UtcNow;
            CameraResourceCounters.SelfRestart();
            await StartLiveViewAsync().ConfigureAwait(false);
            RaiseCameraReady();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Produces a JPEG photo. It tries a live-stream frame first, otherwise stops the reader,
    /// captures through the photo pin, reads the bytes, decodes them for size and mean color,
    /// restores preview and logs telemetry. The gate is held for the whole operation.
    /// </summary>
    public override async Task<CaptureResult> TakePhotoAsync(PhotoCaptureOptions options = null, CancellationToken ct = default)
    {
        await EnsureInitialized().ConfigureAwait(false);
        await _gate.WaitAsync(ct).ConfigureAwait(false);

        bool previewStopped = false;
        var swStopPreview = new Stopwatch();
        var swCapture = new Stopwatch();
        var swRestart = new Stopwatch();
        bool captureOrphaned = false;
        InMemoryRandomAccessStream stream = null;
        Task captureTask = null;
        try
        {
            if (_frameReader is not null && _previewing)
            {
                CaptureResolution requested = CaptureResolution;
                // The live-stream path is skipped only for Auto resolution on a device whose photo
                // pin looks dedicated or larger than preview. Example: Auto with a dedicated pin
                // goes to the photo pin, while an explicit resolution tries the stream first.
                if (!(requested.IsAuto && (HasDedicatedPhotoPin() || PhotoStreamLargerThanPreview())))
                {
                    swCapture.Start();
                    var live = await TryCaptureFromLiveStreamAsync(ct).ConfigureAwait(false);
                    swCapture.Stop();
                    // A null result from the stream falls through to the photo-pin path below.
                    if (live is { } liveFrame)
                    {
                        var (livePreviewMean, livePreviewAge) = PreviewMeanSnapshot();
                        var liveWb = ReadControl(() => _capture.VideoDeviceController.WhiteBalance);
                        var liveExp = ReadControl(() => _capture.VideoDeviceController.Exposure);
                        EmitCapturePipelineProbe(liveFrame.Jpeg, liveFrame.Width, liveFrame.Height, 0L, (long)swCapture.Elapsed.TotalMilliseconds, 0L,
                            new CamDiagSample("stream", DescribeStream(MediaStreamType.VideoPreview), liveWb.Auto, liveWb.Value, liveExp.Auto,
                                liveFrame.Mean, livePreviewMean, livePreviewAge));
                        return new CaptureResult(true, CaptureResultCode.Success, _id, CaptureMode.Photo, null, liveFrame.Jpeg, DateTimeOffset.Now, "");
                    }
                }
            }

            swStopPreview.Start();
            if (_frameReader is not null && _previewing)
            {
                try
                {
                    // The reader is stopped rather than discarded, so TryRestorePreviewNoLockAsync
                    // can start it again.
                    await _frameReader.StopAsync().AsTask(ct).WaitAsync(ct).ConfigureAwait(false);
                    previewStopped = true;
                    _previewing = false;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation propagates. Other stop failures are ignored, and the capture
                    // proceeds with preview possibly still running.
                    _previewing = false;
                    throw;
                }
                catch
                {
                }
            }
            swStopPreview.Stop();

            EnsureCaptureAlive();
            stream = new InMemoryRandomAccessStream();
            ImageEncodingProperties jpegProperties = ImageEncodingProperties.CreateJpeg();
            try
            {
                swCapture.Start();
                captureTask = _capture.CapturePhotoToStreamAsync(jpegProperties, stream).AsTask(ct);
                await captureTask.WaitAsync(ct).ConfigureAwait(false);
                swCapture.Stop();
            }
            catch (OperationCanceledException)
            {
                // Cancellation while the native capture is still pending marks the session as
                // stuck. It is detached so the next call reinitializes. Its stream and session are
                // disposed only once the task ends, and preview restart is scheduled.
                if (captureTask is not null && !captureTask.IsCompleted)
                {
                    captureOrphaned = true;
                    Task confirmTask = captureTask;
                    // Counted as orphaned only if the task is still unfinished after the grace
                    // period.
                    _ = Task.Delay(OrphanConfirmGrace).ContinueWith(_ =>
                    {
                        if (confirmTask.IsCompleted) return;
                        CameraResourceCounters.OrphanedCapture();
                    }, TaskScheduler.Default);

                    InMemoryRandomAccessStream orphanStream = stream;
                    MediaCapture wedgedCapture = _capture;
                    _capture = null;
                    _initialized = false;
                    _ = captureTask.ContinueWith(t =>
                    {
                        _ = t.Exception;
                        try
                        {
                            orphanStream.Dispose();
                        }
                        catch
                        {
                        }
                        if (wedgedCapture is not null)
                        {
                            try
                            {
                                wedgedCapture.Dispose();
                            }
                            catch
                            {
                            }
                            CameraResourceCounters.SessionClosed();
                        }
                    }, TaskScheduler.Default);
                    _ = RestartPreviewAfterOrphanAsync();
                }
                throw;
            }

            // Rewinds and copies the whole encoded photo into a byte array before decoding it
            // separately.
            stream.Seek(0);
            var bytes = new byte[stream.Size];
            using (var reader = new DataReader(stream.GetInputStreamAt(0)))
            {
                await reader.LoadAsync((uint)stream.Size).AsTask(ct).ConfigureAwait(false);
                reader.ReadBytes(bytes);
            }

            int photoWidth = 0;
            int photoHeight = 0;
            (int, int, int)? photoMean = null;
            // Decoding serves diagnostics only. On failure the size stays 0x0 and the mean stays
            // null, and the photo is still returned.
            try
            {
                stream.Seek(0);
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream).AsTask(ct).ConfigureAwait(false);
                photoWidth = (int)decoder.PixelWidth;
                photoHeight = (int)decoder.PixelHeight;
                using SoftwareBitmap decoded = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied).AsTask(ct).ConfigureAwait(false);
                photoMean = MeanColor(decoded);
            }
            catch
            {
            }

            var (previewMean, previewAge) = PreviewMeanSnapshot();
            // Restores preview before reading controls, and clears previewStopped so the finally
            // block does not restart it a second time.
            if (previewStopped)
            {
                swRestart.Start();
                await TryRestorePreviewNoLockAsync().ConfigureAwait(false);
                swRestart.Stop();
                previewStopped = false;
            }

            // A null session or a missing control is absorbed inside ReadControl and shows up as
            // null values.
            var wb = ReadControl(() => _capture.VideoDeviceController.WhiteBalance);
            var exp = ReadControl(() => _capture.VideoDeviceController.Exposure);
            EmitCapturePipelineProbe(bytes, photoWidth, photoHeight,
                (long)swStopPreview.Elapsed.TotalMilliseconds,
                (long)swCapture.Elapsed.TotalMilliseconds,
                (long)swRestart.Elapsed.TotalMilliseconds,
                new CamDiagSample("photo_pin", DescribeStream(MediaStreamType.VideoPreview), wb.Auto, wb.Value, exp.Auto, photoMean, previewMean, previewAge));
            return new CaptureResult(true, CaptureResultCode.Success, _id, CaptureMode.Photo, null, bytes, DateTimeOffset.Now, "");
        }
        finally
        {
            // An orphaned capture's stream belongs to the pending task's continuation, so it is
            // not disposed here.
            if (!captureOrphaned)
            {
                try
                {
                    stream?.Dispose();
                }
                catch
                {
                }
            }

            // After an orphan the reader is discarded. After an early exception with preview
            // stopped, preview is restored. The gate is released last either way.
            if (captureOrphaned)
            {
                try
                {
                    await DiscardFrameReaderNoLockAsync().ConfigureAwait(false);
                }
                catch
                {
                }
            }
            else if (previewStopped)
            {
                try
                {
                    await TryRestorePreviewNoLockAsync().ConfigureAwait(false);
                }
                catch
                {
                }
            }

            _gate.Release();
        }
    }

    /// <summary>
    /// Does nothing if already recording. It applies the current rotation, creates a fresh
    /// in-memory stream and starts MP4 recording at automatic quality. _recording is set only after
    /// the start succeeds.
    /// </summary>
    public override async Task StartVideoAsync(VideoCaptureOptions options, CancellationToken ct)
    {
        await EnsureInitialized();
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_recording) return;
            EnsureCaptureAlive();
            _recordingAbortedByFailure = false;
            try
            {
                _capture.SetPreviewRotation(MapToVideoRotation(_rotation));
            }
            catch
            {
            }

            _videoStream = new InMemoryRandomAccessStream();
            MediaEncodingProfile profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto);
            await _capture.StartRecordToStreamAsync(profile, _videoStream);
            _recording = true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Without an active recording, it reports a failure-aborted recording once and clears the
    /// flag; otherwise it reports that no recording exists. On success it stops, copies the whole
    /// stream into bytes and releases it.
    /// </summary>
    public override async Task<CaptureResult> StopVideoAsync(CancellationToken ct)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!_recording || _capture is null || _videoStream is null)
            {
                if (_recordingAbortedByFailure)
                {
                    _recordingAbortedByFailure = false;
                    throw new CameraUnavailableException(
                        "Video recording was aborted: the camera reported a device failure.",
                        new InvalidOperationException("Recording torn down by MediaCapture.Failed."),
                        "CAMERA_UNAVAILABLE");
                }
                throw new InvalidOperationException("Aktif bir video kaydı yok.");
            }

            await _capture.StopRecordAsync();
            _recording = false;

            var bytes = new byte[_videoStream.Size];
            using (var reader = new DataReader(_videoStream.GetInputStreamAt(0)))
            {
                await reader.LoadAsync((uint)_videoStream.Size);
                reader.ReadBytes(bytes);
            }

            _videoStream.Dispose();
            _videoStream = null;
            return new CaptureResult(true, CaptureResultCode.Success, _id, CaptureMode.Video, null, bytes, DateTimeOffset.Now, "");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Stops recording and preview and clears the preview intent. The session stays open; it is
    /// disposed only by DisposeAsync or a failure reset.
    /// </summary>
    public async Task StopAllAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_recording && _capture is not null)
            {
                try
                {
                    await _capture.StopRecordAsync();
                }
                catch
                {
                }
                _recording = false;
            }

            await DiscardFrameReaderNoLockAsync();
            _previewIntended = false;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Nothing to prepare: photos are taken on demand by TakePhotoAsync.
    /// </summary>
    public override Task GetReadyForCaptureAsync() => Task.CompletedTask;

    /// <summary>
    /// Carries the originating reader so the worker can check it is still the current one.
    /// </summary>
    public record UpdatePreviewRequest(MediaFrameReader sender, MediaFrameArrivedEventArgs args);

    /// <summary>
    /// One photo's diagnostic readings, passed to EmitCapturePipelineProbe for telemetry.
    /// </summary>
    private readonly record struct CamDiagSample(
        string PhotoSource,
        string PreviewStream,
        bool? WbAuto,
        double? WbValue,
        bool? ExpAuto,
        (int, int, int)? PhotoMean,
        (int, int, int)? PreviewMean,
        double PreviewMeanAgeMs);
}
