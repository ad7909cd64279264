/*
 * Base class for capture devices that keeps the user's preview choices and capture-format
 * settings, and turns incoming preview frames into aspect readings and a stalled/flowing state.
 * Each setter stores its value, announces the full current choice set through
 * DeviceChoicesChanged, then calls a virtual hook so a concrete device can apply it. Resolution
 * and live-view quality sit under one lock, and the device reports back the resolution it actually
 * uses. Two timers run alongside: a stall check that starts in the constructor, and an optional
 * live-view watchdog. Derived classes are expected to send every frame through
 * RaisePreviewFrameReady so that both the stall state and the aspect values stay current.
 */
using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.CaptureLibrary.Services;

public abstract class CaptureDeviceBase : ICaptureDevice, IAsyncDisposable
{
    protected readonly CaptureDeviceInfo _id;
    protected CameraRotation _rotation;
    protected PreviewMirrorMode _previewMirror;
    protected int _previewBrightness;
    protected bool _isResultMirror;
    /// <summary>
    /// Written from the frame-delivery path and read by other threads, so all access goes through
    /// Volatile.
    /// </summary>
    private double _lastPreviewAspect;
    private double _recordingPreviewAspect;
    /// <summary>
    /// While true, each frame with a positive aspect also updates _recordingPreviewAspect. The flag
    /// is set only around a recording.
    /// </summary>
    private volatile bool _recordingAspectWindowOpen;
    protected System.Timers.Timer? _liveViewWatchdog;
    /// <summary>
    /// Stopwatch timestamp of the last preview, compared by the live-view watchdog against its 4000
    /// ms limit.
    /// </summary>
    protected long _lastPreviewTicks;
    protected volatile bool _liveViewRequested;
    public bool IsRotationAutomatic { get; private set; }

    public abstract void Start();
    public abstract void Stop();
    public abstract Task StartLiveViewAsync();
    public abstract Task StopLiveViewAsync();
    public abstract Task<CaptureResult> TakePhotoAsync(PhotoCaptureOptions? options = null, CancellationToken ct = default);
    public abstract Task StartVideoAsync(VideoCaptureOptions options, CancellationToken ct = default);
    public abstract Task<CaptureResult> StopVideoAsync(CancellationToken ct = default);
    public abstract ValueTask DisposeAsync();

    public CaptureDeviceInfo Id => _id;

    /// <summary>
    /// A new list is built on every read, so callers can't change state that is shared between
    /// them.
    /// </summary>
    public IReadOnlyList<CaptureMode> SupportedModes
        => new List<CaptureMode> { CaptureMode.Photo, CaptureMode.Video };

    public bool SupportsPhoto => true;
    public virtual bool SupportsVideo => true;

    public CameraRotation Rotation => _rotation;
    public PreviewMirrorMode PreviewMirror => _previewMirror;
    public int PreviewBrightness => _previewBrightness;
    public bool IsResultMirror => _isResultMirror;

    public double LastPreviewAspect => Volatile.Read(ref _lastPreviewAspect);
    public double RecordingPreviewAspect => Volatile.Read(ref _recordingPreviewAspect);

    protected void BeginRecordingAspectWindow()
    {
        // Resets the value to 0 so RecordingPreviewAspect reads 0 until a frame with a positive
        // aspect arrives during this recording.
        Volatile.Write(ref _recordingPreviewAspect, 0d);
        _recordingAspectWindowOpen = true;
    }

    protected void EndRecordingAspectWindow()
    {
        _recordingAspectWindowOpen = false;
    }

    public event EventHandler? CameraReady;
    public event EventHandler<DeviceChoiceEventArgs>? DeviceChoicesChanged;
    public event EventHandler<PreviewFrame>? PreviewFrameReady;
    public event EventHandler<GpuPreviewFrame>? UIPreviewFrameReady;
    public event EventHandler? CaptureFormatChanged;
    public event EventHandler? ShutterReleased;

    public virtual int? HorizonLevelCaptureAngle => null;
    public virtual int? HorizonLevelPreviewAngle => null;
    public event EventHandler? HorizonLevelAngleChanged;

    protected void RaiseHorizonLevelAngleChanged()
        => HorizonLevelAngleChanged?.Invoke(this, EventArgs.Empty);

    public void ApplyAutomaticRotation(CameraRotation rotation)
    {
        // Returns early only when rotation is already automatic and unchanged. A manual rotation
        // with the same value still switches to automatic and raises the event.
        if (IsRotationAutomatic && _rotation == rotation) return;
        _rotation = rotation;
        IsRotationAutomatic = true;
        RaiseDeviceChoices(new DeviceChoiceEventArgs(_id,  rotation, _previewMirror, _isResultMirror, _previewBrightness));
        OnRotationChanged();
    }

    private void RaiseDeviceChoices(DeviceChoiceEventArgs args)
    {
        // Stamps the current automatic flag on every args object, so listeners always see whether
        // the rotation came from ApplyAutomaticRotation or SetRotation.
        args.IsAutomaticRotation = IsRotationAutomatic;
        DeviceChoicesChanged?.Invoke(this, args);
    }

    /// <summary>
    /// Always raises DeviceChoicesChanged and OnRotationChanged, even when the rotation is
    /// unchanged, and clears the automatic flag.
    /// </summary>
    public void SetRotation(CameraRotation rotation)
    {
        IsRotationAutomatic = false;
        _rotation = rotation;
        RaiseDeviceChoices(new DeviceChoiceEventArgs(_id, rotation, _previewMirror, _isResultMirror, _previewBrightness));
        OnRotationChanged();
    }
    public void SetPreviewMirror(PreviewMirrorMode mode)
    {
        _previewMirror = mode;
        RaiseDeviceChoices(new DeviceChoiceEventArgs(_id, _rotation, mode, _isResultMirror, _previewBrightness));
        OnMirrorChanged();
    }
    public void SetPreviewBrightness(int brightness)
    {
        _previewBrightness = brightness;
        RaiseDeviceChoices(new DeviceChoiceEventArgs(_id, _rotation, _previewMirror, _isResultMirror, brightness));
        OnBrightnessChanged();
    }
    public void SetResultMirror(bool isMirror)
    {
        _isResultMirror = isMirror;
        RaiseDeviceChoices(new DeviceChoiceEventArgs(_id, _rotation, _previewMirror, isMirror, _previewBrightness));
        OnResultMirrorChanged();
    }

    private DigitalZoom _digitalZoom = DigitalZoom.None;
    public virtual bool SupportsDigitalZoom => true;
    public DigitalZoom DigitalZoom => _digitalZoom;

    public virtual IReadOnlyList<CaptureResolution> SupportedCaptureResolutions
        => Array.Empty<CaptureResolution>();

    public CaptureResolution CaptureResolution
    {
        get { lock (_captureFormatLock) return _captureResolution; }
    }

    public CaptureResolution ActiveCaptureResolution
    {
        get { lock (_captureFormatLock) return _activeCaptureResolution; }
    }

    /// <summary>
    /// True when the requested resolution and the one the device reported are judged to differ,
    /// using CaptureResolutionMath.IsRejected.
    /// </summary>
    public bool CaptureResolutionRejected
    {
        get
        {
            lock (_captureFormatLock)
                return CaptureResolutionMath.IsRejected(_captureResolution, _activeCaptureResolution);
        }
    }

    public virtual bool CaptureResolutionAppliesToVideo => true;

    /// <summary>
    /// Guards _captureResolution, _activeCaptureResolution and _liveViewQuality. Events are always
    /// raised after the lock is released.
    /// </summary>
    private readonly object _captureFormatLock = new();
    private CaptureResolution _captureResolution;
    private CaptureResolution _activeCaptureResolution;

    public virtual IReadOnlyList<LiveViewQuality> SupportedLiveViewQualities
        => Array.Empty<LiveViewQuality>();

    public LiveViewQuality LiveViewQuality
    {
        get { lock (_captureFormatLock) return _liveViewQuality; }
    }

    private LiveViewQuality _liveViewQuality;

    public void SetDigitalZoom(DigitalZoom zoom)
    {
        // Stores and announces the normalized zoom only. There is no equality check here and no
        // virtual hook.
        DigitalZoom normalized = DigitalZoomMath.Normalize(zoom);
        _digitalZoom = normalized;
        RaiseDeviceChoices(new DeviceChoiceEventArgs(
            _id, _rotation, _previewMirror, _isResultMirror, _previewBrightness)
        {
            DigitalZoom = normalized
        });
    }

    public async Task SetCaptureResolutionAsync(CaptureResolution resolution)
    {
        // Every auto-like resolution is turned into CaptureResolution.Auto, so two different auto
        // values count as equal and the call returns early.
        CaptureResolution normalized = resolution.IsAuto
            ? CaptureResolution.Auto
            : resolution;

        lock (_captureFormatLock)
        {
            if (_captureResolution == normalized) return;
            _captureResolution = normalized;
            // The active resolution goes back to Auto until the device confirms a new one through
            // ReportActiveCaptureResolution, so rejection is not judged against an outdated
            // report.
            _activeCaptureResolution = CaptureResolution.Auto;
        }

        // Handler exceptions from DeviceChoicesChanged propagate to the caller.
        // CaptureFormatChanged handler exceptions are swallowed.
        RaiseDeviceChoices(new DeviceChoiceEventArgs(
            _id, _rotation, _previewMirror, _isResultMirror, _previewBrightness)
        {
            CaptureResolution = normalized
        });
        RaiseCaptureFormatChanged();

        await OnCaptureResolutionChangedAsync();
    }

    public async Task SetLiveViewQualityAsync(LiveViewQuality quality)
    {
        lock (_captureFormatLock)
        {
            if (_liveViewQuality == quality) return;
            _liveViewQuality = quality;
        }

        RaiseDeviceChoices(new DeviceChoiceEventArgs(
            _id, _rotation, _previewMirror, _isResultMirror, _previewBrightness)
        {
            LiveViewQuality = quality
        });
        RaiseCaptureFormatChanged();

        await OnLiveViewQualityChangedAsync();
    }

    protected virtual Task OnCaptureResolutionChangedAsync() => Task.CompletedTask;
    protected virtual Task OnLiveViewQualityChangedAsync() => Task.CompletedTask;

    protected void ReportActiveCaptureResolution(int width, int height)
    {
        CaptureResolution reported = new(width, height);
        // Reports that count as auto are ignored, so a device can only confirm concrete sizes.
        // Repeated identical reports raise nothing.
        if (reported.IsAuto) return;

        lock (_captureFormatLock)
        {
            if (_activeCaptureResolution == reported) return;
            _activeCaptureResolution = reported;
        }

        RaiseCaptureFormatChanged();
    }

    protected void RaiseCaptureFormatChanged()
    {
        // Catches exceptions thrown by handlers so a device's format update does not fail because
        // of a listener. A throwing handler still stops the later handlers in the invocation list.
        try { CaptureFormatChanged?.Invoke(this, EventArgs.Empty); }
        catch { }
    }

    protected virtual void OnRotationChanged() { }
    protected virtual void OnMirrorChanged() { }
    protected virtual void OnBrightnessChanged() { }
    protected virtual void OnResultMirrorChanged() { }

    public virtual Task SetModeAsync(CaptureMode captureMode, bool force = false) => Task.CompletedTask;
    
    public virtual Task GetReadyForCaptureAsync() => Task.CompletedTask;

    public virtual Task NotifyCaptureCountdownStartedAsync(TimeSpan countdown, CancellationToken ct = default)
        => Task.CompletedTask;

    public virtual Task PrepareForPhotoCaptureAsync(TimeSpan untilShutter, CancellationToken ct = default)
        => Task.CompletedTask;
    
    public virtual Task PrepareForVideoCaptureAsync(TimeSpan untilRecord, CancellationToken ct = default)
        => Task.CompletedTask;

    public virtual void UpdatePhotoCountdownRemaining(TimeSpan remaining) { }

    public virtual Task NotifyCaptureCompletedAsync(CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Records for a fixed time: StartVideoAsync, wait, StopVideoAsync. The aspect window opens
    /// only after recording has started and closes before the stop.
    /// </summary>
    public virtual async Task<CaptureResult> RecordVideoAsync(VideoCaptureOptions options, TimeSpan videoTime, CancellationToken ct)
    {
        try
        {
            await StartVideoAsync(options, ct);
            BeginRecordingAspectWindow();
            TimeSpan? maxDuration = options?.MaxDuration;
            // With videoTime 10 s and MaxDuration 5 s, the wait is 5 s. With MaxDuration 15 s or
            // none, it is 10.5 s, the requested time plus 500 ms.
            TimeSpan wait = maxDuration.HasValue && maxDuration.Value < videoTime
                ? maxDuration.Value
                : videoTime.Add(TimeSpan.FromMilliseconds(500));
            await Task.Delay(wait, ct);
            EndRecordingAspectWindow();
            return await StopVideoAsync(ct);
        }
        catch (TaskCanceledException)
        {
            EndRecordingAspectWindow();
            // Stops with CancellationToken.None because the original token is already canceled.
            // Stop errors are ignored so that the canceled result is still returned.
            try { await StopVideoAsync(CancellationToken.None); } catch { }
            return CaptureResult.CanceledByUser(_id);
        }
        catch (Exception ex)
        {
            EndRecordingAspectWindow();
            // Any other failure becomes an UnknownError result that carries the exception message,
            // rather than an exception thrown to the caller.
            return new CaptureResult(false, CaptureResultCode.UnknownError, _id, CaptureMode.Video, null, null, DateTimeOffset.Now, ex.Message);
        }
    }

    /// <summary>
    /// Returns (horizontal, vertical) flip flags for the preview mirror mode. Any mode other than
    /// the two mirror modes gives no flip.
    /// </summary>
    public (bool, bool) GetFlipData()
    {
        return _previewMirror switch
        {
            PreviewMirrorMode.MirrorHorizontal => (true, false),
            PreviewMirrorMode.MirrorVertical => (false, true),
            _ => (false, false)
        };
    }

    protected static double ElapsedMs(long sinceTicks)
        => (Stopwatch.GetTimestamp() - sinceTicks) * 1000d / Stopwatch.Frequency;

    protected void StartWatchdog()
    {
        _liveViewRequested = true;
        // Sets the last-preview time to now so the 4000 ms limit counts from the start of live
        // view, not from an older frame.
        Volatile.Write(ref _lastPreviewTicks, Stopwatch.GetTimestamp());
        // Disposes any earlier timer first, so repeated calls never leave two watchdogs running.
        StopWatchdog();
        _liveViewWatchdog = new System.Timers.Timer(500d) { AutoReset = true };
        _liveViewWatchdog.Elapsed += async (_, _) =>
        {
            if (!_liveViewRequested) return;
            // Runs every 500 ms. Once no preview has been recorded for more than 4000 ms while
            // live view is requested, it calls OnWatchdogTriggeredAsync on each tick until a
            // preview updates _lastPreviewTicks.
            if (ElapsedMs(Volatile.Read(ref _lastPreviewTicks)) > 4000d)
                await OnWatchdogTriggeredAsync();
        };
        _liveViewWatchdog.Start();
    }

    protected void StopWatchdog()
    {
        _liveViewWatchdog?.Stop();
        _liveViewWatchdog?.Dispose();
        _liveViewWatchdog = null;
    }

    protected virtual Task OnWatchdogTriggeredAsync() => Task.CompletedTask;

    protected void RaisePreviewFrameReady(PreviewFrame frame)
    {
        // Stall tracking runs before the aspect update and before the event, so PreviewStall
        // already reflects this frame when subscribers receive it.
        TrackPreviewFrame(frame);
        double aspect = DigitalZoomMath.FrameAspect(frame.Width, frame.Height, frame.RotationDegrees);
        // Only a positive aspect is stored. Frames for which FrameAspect returns 0 or less leave
        // the last known aspect as it was.
        if (aspect > 0d)
        {
            Volatile.Write(ref _lastPreviewAspect, aspect);
            if (_recordingAspectWindowOpen)
                Volatile.Write(ref _recordingPreviewAspect, aspect);
        }
        PreviewFrameReady?.Invoke(this, frame);
    }

    protected void RaiseCameraReady()
        => CameraReady?.Invoke(this, EventArgs.Empty);

    protected void RaiseRecordingStarted()
    {
        // Like the other Raise helpers below, this swallows handler exceptions so device code
        // calling it is not interrupted.
        try { RecordingStarted?.Invoke(this, EventArgs.Empty); } catch { }
    }

    protected void RaiseRecordingStopped()
    {
        try { RecordingStopped?.Invoke(this, EventArgs.Empty); } catch { }
    }

    protected void RaiseCameraTriggeredVideoDialChanged(bool inMovie)
    {
        try { CameraTriggeredVideoDialChanged?.Invoke(this, inMovie); } catch { }
    }

    protected void RaiseCameraTriggeredCaptureDialChanged(bool inMovie)
    {
        try { CameraTriggeredCaptureDialChanged?.Invoke(this, inMovie); } catch { }
    }

    protected void RaiseShutterReleased()
    {
        try { ShutterReleased?.Invoke(this, EventArgs.Empty); } catch { }
    }

    protected void RaiseCameraTriggeredPhotoReceived(CameraTriggeredPhoto photo)
    {
        try { CameraTriggeredPhotoReceived?.Invoke(this, photo); } catch { }
    }

    protected void RaiseDeviceChoicesChanged()
        => RaiseDeviceChoices(new DeviceChoiceEventArgs(_id, _rotation, _previewMirror, _isResultMirror, _previewBrightness));

    public virtual void NotifyDisconnected() { }

    public virtual int PhotoShutterLeadMs => 0;

    /// <summary>Current stall state — UI reads this; init = Flowing.</summary>
    public PreviewStallState PreviewStall => _previewStall;

    /// <summary>
    /// A stall is declared after 1500 ms without frames, or when the same content arrives
    /// repeatedly. With a threshold of 3, the fourth identical frame in a row triggers it.
    /// </summary>
    private const int StallThresholdMs = 1500;
    private const int IdenticalFramesToStall = 3;
    private readonly object _stallLock = new();
    private long _lastFrameTicks;
    private int _lastFrameHash;
    private int _identicalCount;
    private System.Threading.Timer? _stallWatchdog;

    protected CaptureDeviceBase(CaptureDeviceInfo id)
    {
        _id = id;
        // The stall timer runs from construction, but it does nothing until the first frame sets
        // _lastFrameTicks.
        StartPreviewStallWatchdog();
    }

    public virtual bool SignalsRecordingStart => false;

    public virtual bool SignalsShutterRelease => false;
    
    public virtual bool SupportsCameraTriggeredCapture => false;

    public virtual bool CameraTriggeredCaptureNeedsLiveViewOff => false;

    public virtual Task EnsureReadyForCameraTriggeredCaptureAsync(CancellationToken ct = default) => Task.CompletedTask;

    public event EventHandler<CameraTriggeredPhoto>? CameraTriggeredPhotoReceived;

    public virtual bool HasPendingCameraTriggeredPhoto => false;

    public virtual void DiscardPendingCameraTriggeredPhoto(string reason) { }

    /// <summary>
    /// The default is to throw, so callers should check SupportsCameraTriggeredCapture before
    /// waiting.
    /// </summary>
    public virtual Task<CaptureResult> WaitForCameraTriggeredPhotoAsync(CancellationToken ct = default)
        => throw new NotSupportedException("Bu kamera gövde düğmesiyle çekimi bildirmiyor (SupportsCameraTriggeredCapture=false).");

    /// <summary>
    /// The default returns null, which means no camera-triggered photo is available.
    /// </summary>
    public virtual Task<CaptureResult?> TakeCameraTriggeredPhotoAsync(DateTimeOffset notBefore) => Task.FromResult<CaptureResult?>(null);

    public virtual Task SetExposureControlledByPhotographerAsync(bool photographerControls, CancellationToken ct = default)
        => Task.CompletedTask;

    public virtual bool SupportsCameraTriggeredVideo => false;

    public virtual bool CameraTriggeredVideoNeedsLiveViewOff => false;
    
    public virtual Task<CaptureResult> RecordCameraTriggeredVideoAsync(TimeSpan maxDuration, CancellationToken ct = default)
        => throw new NotSupportedException("Bu kamera gövde kayıt düğmesini bildirmiyor (SupportsCameraTriggeredVideo=false).");

    public event EventHandler? RecordingStarted;

    public event EventHandler? RecordingStopped;

    public event EventHandler<bool>? CameraTriggeredVideoDialChanged;
    public event EventHandler<bool>? CameraTriggeredCaptureDialChanged;

    /// <summary>
    /// FNV-1a style hash of the frame bytes: XOR each byte, then multiply by the prime. Only the
    /// first DataLength bytes are used when DataLength is in range, so stale buffer tail bytes are
    /// not hashed. A null or empty buffer hashes to 0.
    /// </summary>
    private static int ComputeFrameHash(PreviewFrame frame)
    {
        byte[]? data = frame.Data;
        if (data is null || data.Length == 0) return 0;
        int n = frame.DataLength > 0 && frame.DataLength <= data.Length ? frame.DataLength : data.Length;
        int hash = unchecked((int)2166136261);
        for (int i = 0; i < n; i++) { hash ^= data[i]; hash = unchecked(hash * 16777619); }
        return hash;
    }

    protected void StartPreviewStallWatchdog()
    {
        if (_stallWatchdog == null)
        {
            // The first check runs after 500 ms and then every 500 ms. Exceptions are caught
            // because an unhandled exception in a thread-pool timer callback ends the process.
            _stallWatchdog = new System.Threading.Timer(_ =>
            {
                try { CheckPreviewStallTimeout(); } catch { }
            }, null, 500, 500);
        }
    }

    protected void StopPreviewStallWatchdog()
    {
        _stallWatchdog?.Dispose();
        _stallWatchdog = null;
    }

    protected virtual PreviewStallReason GetStallReason() => PreviewStallReason.Unresponsive;

    private void TrackPreviewFrame(PreviewFrame frame)
    {
        long now = DateTime.UtcNow.Ticks;
        int hash = ComputeFrameHash(frame);
        lock (_stallLock)
        {
            // The first frame never counts as identical, because _lastFrameTicks is still 0 before
            // it.
            bool same = hash == _lastFrameHash && _lastFrameTicks != 0;
            // Any differing frame resets the run. Frames A, A, A, A give counts 0, 1, 2, 3, and
            // the fourth frame sets the stall.
            _identicalCount = same ? _identicalCount + 1 : 0;
            _lastFrameHash = hash;
            _lastFrameTicks = now;
            if (_identicalCount >= IdenticalFramesToStall)
            {
                SetStall(true, (long)TimeSpan.FromTicks(now - _lastFrameTicks).TotalMilliseconds);
                return;
            }
            if (!same)
            {
                // A different frame normally clears the stall. A Capturing stall is kept as long
                // as the device still reports Capturing, so preview frames during capture do not
                // end the pause early.
                if (_previewStall.Reason == PreviewStallReason.Capturing
                    && GetStallReason() == PreviewStallReason.Capturing)
                    return;
                SetStall(false, 0);
            }
        }
    }

    public void CheckPreviewStallTimeout()
    {
        lock (_stallLock)
        {
            // Before any frame has arrived there is nothing to time, so a device that never
            // delivers preview is not marked stalled here.
            if (_lastFrameTicks == 0) return;
            long elapsedMs = (long)TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _lastFrameTicks).TotalMilliseconds;
            // With the last frame 1600 ms ago, this reports stalled with forMs 1600. Later ticks
            // keep updating forMs but raise no new event.
            if (elapsedMs >= StallThresholdMs)
                SetStall(true, elapsedMs);
        }
    }

    protected void PublishPreviewPausedForCapture()
    {
        // Marks the preview as stalled with whatever reason GetStallReason gives. If that is
        // Capturing, arriving frames won't clear the stall until the reason changes.
        lock (_stallLock) SetStall(true, 0);
    }

    /// <summary>
    /// Callers hold _stallLock. The reason is taken from the virtual GetStallReason when stalled,
    /// and is None when flowing.
    /// </summary>
    private void SetStall(bool stalled, long forMs)
    {
        PreviewStallReason reason = stalled ? GetStallReason() : PreviewStallReason.None;
        PreviewStallState next = stalled ? new PreviewStallState(true, reason, forMs) : PreviewStallState.Flowing;
        // PreviewStallChanged fires only when the stalled flag or the reason changes. A different
        // duration alone is stored without an event.
        bool changed = _previewStall.IsStalled != next.IsStalled || _previewStall.Reason != next.Reason;
        _previewStall = next;
        if (changed)
            PreviewStallChanged?.Invoke(this, next);
    }

    public event EventHandler<PreviewStallState>? PreviewStallChanged;
    private PreviewStallState _previewStall = PreviewStallState.Flowing;
}
