/*
 * Drives one tethered DSLR through a vendor camera object for photos, video and live view, and
 * keeps diagnostic state about the connection. A one-permit SemaphoreSlim gate serializes the
 * camera commands: the photo shutter, starting a recording and stopping live view. Files the
 * camera sends arrive as PhotoCaptured events, and the handler downloads each one and completes
 * whichever TaskCompletionSource a photo or recording left waiting. The live-view loop runs
 * separately and skips reading frames while _suspendLiveViewMtp or _recording is set. Swapping the
 * camera object must go through SetCameraDevice so the event subscription and the hooked settings
 * follow it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using BaseCameraDevice.Classes;
using EOSControl.Canon;
using EOSControl.Nikon;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;

/// <summary>
/// The core of the DSLR device: its state, the camera object it drives, the photo, video and
/// live-view paths, and the settings the advanced panel reads and writes.
/// </summary>
public partial class DslrDevice
{
    // Timings (ms unless named otherwise).
    private const int FPS = 20;
    private const int StopLeadMs = 500;
    private const int StopRecordTimeoutMs = 10_000;
    private const int VideoReadyTimeoutSeconds = 60;
    private const int EvfWarmupMaxNullFrames = 1_000;
    private const int EvfWarmupBudgetMs = 11_000;
    private const int EvfAfTelemetryMaxPerStage = 3;
    private const int LiveViewOutputOffRestartMs = 500;
    private const int PrepExpiryAfterDueMs = 3_000;
    private const int PrepLeadMirrorMs = 700;
    private const int PrepLeadMirrorMfMs = 300;
    private const int MirrorFreezeBeforeZeroMs = 600;
    private const int PreviewAfGapMs = 250;
    /// <summary>
    /// Upper bound on how long TakePhotoAsync waits for the shot's file after the shutter returns.
    /// </summary>
    private const int PhotoDownloadTimeoutSeconds = 30;
    /// <summary>
    /// Passed to the brightness controller that the constructor builds.
    /// </summary>
    private const int CapturePreSwapMs = 400;

    /// <summary>
    /// Single permit. Every command below that waits on it releases it in a finally, and the photo
    /// path holds it only around the shutter call.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly BrightnessSwapController _brightness;
    private readonly DateTime _createdUtc = DateTime.UtcNow;
    private IAppTelemetry? _telemetry;

    /// <summary>The vendor camera object this device drives; null while the camera is away.</summary>
    private BaseCameraDevice.ICameraDevice? thisCameraDevice;
    /// <summary>
    /// Records whether the handler is attached to thisCameraDevice, so SetCameraDevice detaches
    /// only what it attached.
    /// </summary>
    private bool _photoCapturedSubscribed;
    /// <summary>
    /// Set by TakePhotoAsync for the span of one capture and cleared in its finally. The
    /// PhotoCaptured handler completes it with the downloaded path, or with null when the transfer
    /// failed.
    /// </summary>
    private TaskCompletionSource<string?>? _photoReadyTcs;

    private bool _initialized;
    private bool _previewing;
    /// <summary>
    /// Volatile because the frame loop writes it while StopLiveViewThreadLocked clears it from
    /// another thread.
    /// </summary>
    private volatile bool _liveviewrunning;
    private Task? _liveViewThread;
    private CancellationTokenSource? ctsLiveview;
    private long _liveViewRequestSeq;
    private DateTime liveViewStartDateTime;
    private DateTime _lastGoodEvfUtc;
    private long _evfWarmupUntilTicks;
    /// <summary>
    /// Used as a flag through Interlocked.Exchange: 1 means the next good frame clears the capture
    /// pause, and the exchange back to 0 lets only one frame do so.
    /// </summary>
    private int _clearCapturePauseOnFirstFrame;
    /// <summary>
    /// While true, the frame loop skips GetLiveViewImage. TakePhotoAsync sets it around the shutter
    /// and clears it before releasing the gate.
    /// </summary>
    private volatile bool _suspendLiveViewMtp;
    private bool _liveViewOffForCameraTrigger;
    private int _liveViewStartFailures;
    private int _liveViewFailureReports;
    private int _evfAfFocusedReports;
    private int _outsideLiveViewReports;

    /// <summary>
    /// Volatile, read by the frame loop on every tick; set only after StartRecordMovie returns.
    /// </summary>
    private volatile bool _recording;
    private volatile bool _recordFlowActive;
    /// <summary>
    /// True between starting a recording and receiving its movie file. The PhotoCaptured handler
    /// routes a movie file to _videoReadyTcs only while it is set, then clears it.
    /// </summary>
    private bool isWaitVideo;
    private TaskCompletionSource? _recordStartTcs;
    private TaskCompletionSource<string?>? _videoReadyTcs;
    private bool _cameraTriggeredVideoInFlight;
    private int _movieModeEntered;
    private long _movieSwitchSinceTicks;
    private bool _saveToRestorePending;
    private string? _lastVideoBlockLabel;

    /// <summary>
    /// A pending countdown preparation. TakePhotoAsync swaps it out with Interlocked.Exchange, so
    /// at most one capture claims it.
    /// </summary>
    private CapturePrep? _prep;
    private int _prepGen;
    private PrepReleaseNote? _lastPrepRelease;
    private int _prepReleasedReports;
    private long _previewPausedForCaptureSinceTicks;
    private NikonCountdownAf? _nikonCountdownAf;
    private string _lastNikonAf = "";
    private bool _lastNikonAfInCountdown;
    private long _lastNikonAfMs;
    private long _staleNikonEventUntilTicks;
    private CanonSDKBase? _cardEventsCam;
    private Timer? _settingsPollTimer;

    // Diagnostics of the connection, reported when the camera goes away.
    private DownloadInfo? _lastDownload;
    private DateTime? _lastDownloadIncompleteUtc;
    private string _lastReannounce = "";
    private long _lastReannounceWaitMs;
    private int _captureOkCount;
    private int _captureBusyRetries;
    private DateTime? _lastCaptureOkUtc;
    private string _currentOp = "idle";
    private DateTime _currentOpSinceUtc = DateTime.UtcNow;
    private string _lastErrorCode = "";
    private string _lastErrorWhere = "";
    private DateTime? _lastErrorUtc;
    private DateTime? _busySinceUtc;
    private int _deadSessionRounds;

    /// <summary>
    /// The settings properties already hooked, guarded by locking the set itself. It is cleared
    /// whenever the camera object changes so the new object's properties get hooked again.
    /// </summary>
    private readonly HashSet<PropertyValue<long>> _hookedProperties = new();

    public CameraDeviceManager.CameraDeviceManager DeviceManager { get; }

    public DslrDevice(CaptureDeviceInfo id, CameraDeviceManager.CameraDeviceManager deviceManager, BaseCameraDevice.ICameraDevice? cameraDevice)
        : base(id)
    {
        DeviceManager = deviceManager;
        // The controller is built before the camera is bound, and its callback raises
        // SettingsChanged just as a hooked property change does.
        _brightness = new BrightnessSwapController(new WindowsBrightnessAccessor(this), CapturePreSwapMs, () => SettingsChanged?.Invoke(this, EventArgs.Empty));
        // thisCameraDevice starts null, so a non-null object passed here is always subscribed; a
        // null one leaves the device detached.
        SetCameraDevice(cameraDevice);
    }

    /// <summary>False once the camera object has been taken away (a detached device).</summary>
    public bool HasCameraDevice => thisCameraDevice != null;

    public event EventHandler? SettingsChanged;

    /// <summary>
    /// Binds the device to the current camera object, for example after the camera came back with
    /// a new object; the photo event and the settings hooks move with it.
    /// </summary>
    public void SetCameraDevice(BaseCameraDevice.ICameraDevice? cameraDevice)
    {
        // Binding the same object again does nothing, so the photo event is never subscribed
        // twice.
        if (ReferenceEquals(thisCameraDevice, cameraDevice))
            return;
        // Only a subscription this device made is removed from the old object.
        if (thisCameraDevice != null && _photoCapturedSubscribed)
            thisCameraDevice.PhotoCaptured -= ThisCameraDevice_PhotoCaptured;
        _photoCapturedSubscribed = false;
        // Clearing the set lets EnsureSettingsSubscriptions hook the new object's properties even
        // when they compare equal to old ones.
        lock (_hookedProperties)
            _hookedProperties.Clear();

        thisCameraDevice = cameraDevice;
        // A null object leaves the device detached: no photo event is subscribed and the hooked
        // set stays empty.
        if (cameraDevice == null)
            return;

        cameraDevice.PhotoCaptured += ThisCameraDevice_PhotoCaptured;
        _photoCapturedSubscribed = true;
        HookCardEvents();
    }

    #region Settings

    public DslrSettingDescriptor Iso => Descriptor("Iso", "DslrIso");
    public DslrSettingDescriptor ShutterSpeed => Descriptor("ShutterSpeed", "DslrShutterSpeed");
    public DslrSettingDescriptor Aperture => Descriptor("Aperture", "DslrAperture");
    public DslrSettingDescriptor WhiteBalance => Descriptor("WhiteBalance", "DslrWhiteBalance");
    public DslrSettingDescriptor ExposureCompensation => Descriptor("ExposureCompensation", "DslrExposureCompensation");
    public DslrSettingDescriptor FocusMode => Descriptor("FocusMode", "DslrFocusMode");
    public DslrSettingDescriptor ImageQuality => Descriptor("ImageQuality", "DslrImageQuality");
    public DslrSettingDescriptor MeteringMode => Descriptor("MeteringMode", "DslrMeteringMode");
    public DslrSettingDescriptor Mode => Descriptor("Mode", "DslrMode");

    private DslrSettingDescriptor Descriptor(string key, string l10nKey)
    {
        // A setting the camera does not report resolves to null, and no descriptor is built for
        // it.
        var pv = ResolveProperty(key);
        return pv == null ? null! : BuildDescriptor(key, l10nKey, pv);
    }

    public Task<DslrApplyResult> ApplyChangesAsync(IReadOnlyDictionary<string, string> stagedValues, CancellationToken ct = default, bool skipLiveViewPause = false)
        => ApplyStagedValuesAsync(stagedValues, skipLiveViewPause, ct);

    /// <summary>Hooks the change event of every setting the camera reports, once each.</summary>
    private void EnsureSettingsSubscriptions()
    {
        var cam = thisCameraDevice;
        if (cam == null)
            return;
        // The nine fixed settings come first; any the camera lacks are null and skipped below, as
        // are null entries among the advanced properties.
        var all = new List<PropertyValue<long>?>
        {
            cam.IsoNumber, cam.ShutterSpeed, cam.FNumber, cam.WhiteBalance, cam.ExposureCompensation,
            cam.FocusMode, cam.CompressionSetting, cam.ExposureMeteringMode, cam.Mode,
        };
        if (cam.AdvancedProperties != null)
            all.AddRange(cam.AdvancedProperties);
        foreach (var pv in all)
        {
            if (pv == null)
                continue;
            lock (_hookedProperties)
            {
                // Add returns false for a property already in the set, so repeated calls hook each
                // one once. The hook itself runs outside the lock.
                if (!_hookedProperties.Add(pv))
                    continue;
            }
            HookPropertyChanged(pv);
        }
    }

    private void OnPvPropertyChanged(object? sender, PropertyChangedEventArgs e)
        => SettingsChanged?.Invoke(this, EventArgs.Empty);

    private string PowerSourceTag => PowerSource switch
    {
        CameraPowerSource.AcAdapter => "ac",
        CameraPowerSource.Battery => "battery",
        _ => "unknown",
    };

    #endregion

    #region Diagnostics

    /// <summary>
    /// Records the current operation and when it began, for the connection diagnostics.
    /// </summary>
    private void SetOp(string op)
    {
        _currentOp = op;
        _currentOpSinceUtc = DateTime.UtcNow;
    }

    private void NoteCameraError(string where, Exception? error, string? code = null)
    {
        _lastErrorWhere = where;
        // An explicit code wins; otherwise it is derived from the exception, and with neither it
        // is empty.
        _lastErrorCode = code ?? (error == null ? "" : DescribeCaptureError(error).code);
        _lastErrorUtc = DateTime.UtcNow;
        // Only the first error after the last success sets this, so it marks the start of a
        // failing stretch; NoteCameraOk clears it.
        _busySinceUtc ??= DateTime.UtcNow;
    }

    private void NoteCameraOk() => _busySinceUtc = null;

    /// <summary>A live-view start that failed all its attempts counts as one dead round of the session.</summary>
    private void NoteLiveViewRoundFailed(string camName, Exception error)
    {
        // Each call adds one dead round and records the error under "live_view_round".
        _deadSessionRounds++;
        NoteCameraError("live_view_round", error);
        Trace.WriteLine($"[DSLR] {camName}: canlı görüntü turu başarısız ({_deadSessionRounds}): {error.GetType().Name}: {error.Message}");
    }

    private static void CamVidLog(string message) => Trace.WriteLine("[DSLRVID] " + message);

    private async Task WaitForNikonInitAsync(string reason)
    {
        // Only a Nikon object whose initialization is still running is awaited; every other camera
        // returns at once.
        if (thisCameraDevice is not NikonBase nikon || nikon.InitCompleted.IsCompleted)
            return;
        Trace.WriteLine($"[DSLR] Nikon hazırlığı bekleniyor ({reason})");
        // An initialization that failed is swallowed, so the caller carries on as if it had
        // finished.
        try { await nikon.InitCompleted.ConfigureAwait(false); } catch { }
    }

    #endregion

    #region Photo

    public override async Task<CaptureResult> TakePhotoAsync(PhotoCaptureOptions? options = null, CancellationToken ct = default)
    {
        var sw = Stopwatch.StartNew();
        // Cleared so the download recorded by the PhotoCaptured handler belongs to this capture.
        _lastDownload = null;
        SetOp("capture");
        var cam = thisCameraDevice;
        if (cam == null || !cam.IsConnected)
        {
            // A shutter time of -1 in the report means the shutter never fired.
            ReportCaptureResult("not_connected", sw, -1, false, null);
            return Fail(CaptureMode.Photo, CaptureResultCode.NoCameraAvailable, "Camera is not connected");
        }

        await EnsureInitialized().ConfigureAwait(false);
        // The source is published before the shutter fires, so a file event arriving right after
        // CapturePhoto finds it. RunContinuationsAsynchronously keeps this method's continuation
        // off the event thread.
        var ready = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _photoReadyTcs = ready;
        MarkPreviewPausedForCapture();
        long shutterMs = -1;
        CapturePrepClaim? claim = null;
        try
        {
            // A countdown preparation still pending is taken over by this capture and released
            // after it.
            var prep = Interlocked.Exchange(ref _prep, null);
            if (prep != null)
                claim = await ClaimCapturePrepAsync(prep, ct).ConfigureAwait(false);

            // The gate covers only the shutter, not the download wait, so other commands can run
            // while the file transfers.
            await _gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                _suspendLiveViewMtp = true;
                await Task.Run(cam.CapturePhoto, ct).ConfigureAwait(false);
                // Milliseconds from the start of the call until CapturePhoto returned, including
                // the prep claim and the wait for the gate.
                shutterMs = sw.ElapsedMilliseconds;
            }
            finally
            {
                _suspendLiveViewMtp = false;
                _gate.Release();
            }

            string? path;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // The linked source cancels after 30 seconds or when the caller cancels. The
                // filter lets only the caller's cancel propagate, while a timeout becomes a null
                // path and an ImageNotfound result.
                timeout.CancelAfter(TimeSpan.FromSeconds(PhotoDownloadTimeoutSeconds));
                try { path = await ready.Task.WaitAsync(timeout.Token).ConfigureAwait(false); }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested) { path = null; }
            }

            if (string.IsNullOrEmpty(path))
            {
                ReportCaptureResult("no_file", sw, shutterMs, PreparedCaptureFiredWithoutAf(), claim);
                return Fail(CaptureMode.Photo, CaptureResultCode.ImageNotfound, "CameraErrorTimeout");
            }

            // The whole file is read so the result carries both the bytes and the path; the
            // capture service imports the bytes when they are present.
            var bytes = await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false);
            _lastCaptureOkUtc = DateTime.UtcNow;
            _captureOkCount++;
            NoteCameraOk();
            ReportCaptureResult("ok", sw, shutterMs, PreparedCaptureFiredWithoutAf(), claim);
            return new CaptureResult(true, CaptureResultCode.Success, _id, CaptureMode.Photo, path, bytes, DateTimeOffset.Now);
        }
        catch (OperationCanceledException)
        {
            // Cancellation comes back as a result rather than an exception, so the caller's own
            // guard sees a failed, cancelled capture.
            return CaptureResult.CanceledByUser(_id);
        }
        catch (Exception ex)
        {
            NoteCameraError("capture", ex);
            ReportCaptureResult("failed", sw, shutterMs, false, claim, ex);
            return Fail(CaptureMode.Photo, CaptureResultCode.UnknownError, ex.Message);
        }
        finally
        {
            if (claim?.Prep != null)
                _ = ReleaseClaimedPrepAsync(claim.Prep, "capture_done", true);
            // Cleared so a late photo file is reported as unrequested instead of completing a
            // finished capture.
            _photoReadyTcs = null;
            ClearPreviewPausedForCapture();
            SetOp("idle");
        }
    }

    private CaptureResult Fail(CaptureMode mode, CaptureResultCode code, string message)
        => new(false, code, _id, mode, null, null, DateTimeOffset.Now, message);

    /// <summary>
    /// A file the camera sent: saved into the app's capture folder, then handed to the waiting
    /// video stop or photo, or logged as unrequested.
    /// </summary>
    private void ThisCameraDevice_PhotoCaptured(object sender, PhotoCapturedEventArgs e)
    {
        // The object that raised the event is preferred, so a file from a replaced camera object
        // is still transferred through that object.
        var cam = sender as BaseCameraDevice.ICameraDevice ?? thisCameraDevice;
        var ext = Path.GetExtension(e.FileName ?? "").TrimStart('.').ToLowerInvariant();
        var isMovie = IsMovieFormat(ext);
        var media = isMovie ? "video" : "photo";
        // A movie goes to the video source only while a recording waits for it; a photo goes to
        // the capture source whenever one is set. For example, a movie file arriving with no
        // recording waiting has no waiter and is kept as unrequested.
        var waiting = isMovie ? (isWaitVideo ? _videoReadyTcs : null) : _photoReadyTcs;
        var sw = Stopwatch.StartNew();
        string? target = null;
        try
        {
            var folder = Path.Combine(Path.GetTempPath(), "dslr-captures");
            Directory.CreateDirectory(folder);
            // Files are named from the local time to the millisecond, and a file without an
            // extension is saved as jpg.
            target = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}.{(string.IsNullOrEmpty(ext) ? "jpg" : ext)}");
            cam?.TransferFile(e.Handle, target);
            RecordDownload(cam!, media, waiting != null, target, sw.ElapsedMilliseconds, null);
        }
        catch (Exception ex)
        {
            RecordDownload(cam!, media, waiting != null, target, sw.ElapsedMilliseconds, ex);
            // A failed transfer hands the waiter null, which TakePhotoAsync reports as no_file.
            target = null;
        }

        if (waiting == null)
        {
            // With no waiter the transfer is only reported, as "kept" or "failed"; a kept file
            // stays in the capture folder.
            ReportUnrequestedTransfer(media, target == null ? "failed" : "kept");
            return;
        }
        if (isMovie)
            isWaitVideo = false;
        // TrySetResult tolerates a source that has already completed.
        waiting.TrySetResult(target);
    }

    #endregion

    #region Video

    public override async Task StartVideoAsync(VideoCaptureOptions options, CancellationToken ct = default)
    {
        var cam = thisCameraDevice ?? throw new InvalidOperationException("Camera is not connected");
        var started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Published before waiting for the gate and completed in the finally whether the start
        // succeeded or failed, so anything awaiting it is always released.
        _recordStartTcs = started;
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Checked under the gate, so two concurrent starts cannot both pass it.
            if (_recording)
                throw new InvalidOperationException("Video kaydı zaten sürüyor.");
            await EnterMovieModeAsync("kayıt", ct).ConfigureAwait(false);
            // The video source and flag are set before StartRecordMovie, so the movie file is
            // routed to this recording whenever it arrives.
            _videoReadyTcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            isWaitVideo = true;
            await Task.Run(cam.StartRecordMovie, ct).ConfigureAwait(false);
            _recording = true;
            CamVidLog("kayıt başladı");
        }
        catch
        {
            // On any failure both are reset, so a later movie file is treated as unrequested.
            isWaitVideo = false;
            _videoReadyTcs = null;
            throw;
        }
        finally
        {
            started.TrySetResult();
            _gate.Release();
        }
    }

    /// <summary>
    /// Sends the stop to the camera on its own thread; the caller joins it with a timeout, so a
    /// body that never answers cannot hang the flow.
    /// </summary>
    private Thread StopRecordVideo()
    {
        // The camera object is captured when the stop is sent, so a later swap does not redirect
        // the command.
        var cam = thisCameraDevice;
        // A background thread does not keep the process alive, and a failed stop is logged rather
        // than thrown to the joining caller.
        var thread = new Thread(() =>
        {
            try { cam?.StopRecordMovie(); }
            catch (Exception ex) { CamVidLog("durdurma komutu düştü: " + ex.GetType().Name + ": " + ex.Message); }
        })
        { IsBackground = true, Name = "DslrStopRecord" };
        thread.Start();
        return thread;
    }

    /// <summary>Video in photographer mode is started from the body itself, not from here.</summary>
    private bool IsPhotographerVideoExpected() => _cameraTriggeredVideoInFlight || SupportsCameraTriggeredVideo && IsExposureControlledByPhotographer;

    /// <summary>Whether the photographer, not the app, sets the exposure (photographer mode).</summary>
    private bool IsExposureControlledByPhotographer { get; set; }

    public override Task SetExposureControlledByPhotographerAsync(bool photographerControls, CancellationToken ct = default)
    {
        IsExposureControlledByPhotographer = photographerControls;
        return Task.CompletedTask;
    }

    /// <summary>
    /// After a movie the photographer fired, Canon stills are saved where they were saved before.
    /// </summary>
    private async Task RestoreSaveToAfterCameraTriggeredMovieAsync(CanonSDKBase canon, string reason)
    {
        // The pending flag is cleared before the attempt, so a failed restore is only logged and
        // not tried again here.
        _saveToRestorePending = false;
        try { await Task.Run(() => canon.RestoreStillsSaveTo(reason)).ConfigureAwait(false); }
        catch (Exception ex) { CamVidLog("kayıt yeri geri alınamadı: " + ex.GetType().Name + ": " + ex.Message); }
    }

    #endregion

    #region Live view

    public override async Task StopLiveViewAsync()
    {
        // The request counter moves before any waiting, and the preparation is released before
        // taking the gate.
        Interlocked.Increment(ref _liveViewRequestSeq);
        await ReleasePrepForLiveViewChangeAsync("stop_lv").ConfigureAwait(false);
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            StopWatchdog();
            StopLiveViewThreadLocked();
            // A failing StopLiveView is noted rather than thrown, and _previewing is cleared
            // either way.
            try { thisCameraDevice?.StopLiveView(); } catch (Exception ex) { NoteCameraError("live_view_stop", ex); }
            _previewing = false;
        }
        finally { _gate.Release(); }
    }

    /// <summary>Ends the frame loop; the caller holds the gate.</summary>
    private void StopLiveViewThreadLocked()
    {
        // Does not wait for the loop: the flag and the token make it exit at its next check, or
        // wake it early from its wait.
        _liveviewrunning = false;
        try { ctsLiveview?.Cancel(); } catch { }
        _liveViewThread = null;
    }

    private async Task RestartLiveView()
    {
        // The stop fully finishes, gate included, before the start begins.
        await StopLiveViewAsync().ConfigureAwait(false);
        await StartLiveViewAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Pulls live-view frames (JPEG) from the camera at about fps per second and raises them as
    /// preview frames, until cancelled or the camera goes away.
    /// </summary>
    private void LiveViewThreadFunc(int fps, CancellationToken ct)
    {
        _liveviewrunning = true;
        // The rate is floored at 1: fps 20 gives a 50 ms interval, and fps 0 gives 1000 ms.
        var interval = TimeSpan.FromMilliseconds(1000.0 / Math.Max(1, fps));
        var clock = Stopwatch.StartNew();
        try
        {
            while (_liveviewrunning && !ct.IsCancellationRequested)
            {
                var frameStart = clock.Elapsed;
                var cam = thisCameraDevice;
                // The loop ends quietly when the camera object is gone or disconnected.
                if (cam == null || !cam.IsConnected)
                    break;
                // While a shutter or recording is under way, no frame is read, but the loop keeps
                // ticking at its interval.
                if (!_suspendLiveViewMtp && !_recording)
                {
                    byte[]? data = null;
                    try { data = cam.GetLiveViewImage(); }
                    catch (Exception ex) { NoteCameraError("live_view_frame", ex); }

                    // Only data that parses as a JPEG with a size is raised; anything else is
                    // dropped without a report.
                    if (data != null && TryReadPlainJpegSize(data, 0, data.Length, out var width, out var height))
                    {
                        _lastGoodEvfUtc = DateTime.UtcNow;
                        if (Interlocked.Exchange(ref _clearCapturePauseOnFirstFrame, 0) == 1)
                            ClearPreviewPausedForCapture();
                        // The timestamp is in microseconds of the loop's own clock.
                        RaisePreviewFrameReady(new PreviewFrame(data, width, height, (long)(clock.Elapsed.TotalMilliseconds * 1000), DataLength: data.Length));
                    }
                }

                // The loop sleeps only for what is left of the interval: a frame that took 30 ms
                // at 50 ms waits 20 ms. WaitOne on the token's handle returns early on cancel.
                var left = interval - (clock.Elapsed - frameStart);
                if (left > TimeSpan.Zero)
                    ct.WaitHandle.WaitOne(left);
            }
        }
        finally
        {
            // Cleared on every exit, including a break for a lost camera.
            _liveviewrunning = false;
        }
    }

    #endregion

    public override void Stop()
    {
        // Stop starts the live-view stop and returns without waiting for it to finish.
        _ = StopLiveViewAsync();
    }

    public override ValueTask DisposeAsync() => CloseInternalAsync();
}
