/*
 * Base class for a camera device that drives photo and video capture through HTTP helper calls and
 * supplies preview frames. Photo, video start, video stop and disposal are serialized by a
 * one-slot semaphore, and they set busy, ready and recording flags that the fallback preview reads
 * when drawing its status card. Live view runs a background loop that repeatedly calls an
 * overridable stream routine while the connection state is Connected. Alongside it, a watchdog
 * draws a synthetic status frame whenever no stream frame has arrived for 750 ms. Derived classes
 * supply the stream, the keep-alive hooks and the connection state.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers;
using SkiaSharp;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.GoPro;

/// <summary>
/// Subclasses override RunStreamAsync and report real frames through EmitStreamFrame, and they keep
/// _deviceConnectionState current so the loop knows when to stream.
/// </summary>
public abstract class GoProCaptureDeviceBase : CaptureDeviceBase
{
    /// <summary>
    /// Static, so only one fallback frame is rendered at a time across every instance of every
    /// subclass.
    /// </summary>
    private static readonly object _skiaLock = new();

    protected bool _recording;
    /// <summary>
    /// Volatile because the watchdog thread reads these flags while capture methods write them on
    /// other threads.
    /// </summary>
    protected volatile bool _captureBusy;
    protected volatile bool _captureStatusReady;
    /// <summary>
    /// Set only after a successful mode change; null means the mode is unknown, so the first
    /// SetModeAsync call always sends a command.
    /// </summary>
    protected CaptureMode? _lastMode;
    /// <summary>
    /// While true, the preview loop keeps ticking but skips RunStreamAsync; StartLiveViewAsync
    /// clears it.
    /// </summary>
    protected bool _forceStop;
    /// <summary>
    /// A non-null, uncanceled source means a preview loop is running.
    /// </summary>
    protected CancellationTokenSource? _previewCts;
    /// <summary>
    /// Serializes TakePhotoAsync, StartVideoAsync, StopVideoAsync and DisposeAsync so camera
    /// commands never overlap.
    /// </summary>
    protected readonly SemaphoreSlim _gate = new(1, 1);
    protected bool _streamStarted;
    /// <summary>
    /// Environment.TickCount64 of the last real frame, accessed only through Interlocked; it starts
    /// at 0, so fallback frames appear until the first stream frame arrives.
    /// </summary>
    private long _lastStreamFrameTicks;
    protected GoProConnectionState _deviceConnectionState = GoProConnectionState.Disconnected;

    protected GoProCaptureDeviceBase(CaptureDeviceInfo id) : base(id) { }

    public override bool SupportsDigitalZoom => false;

    protected static void Log(string msg) { }

    public override async Task SetModeAsync(CaptureMode captureMode, bool force = false)
    {
        // For example, with _lastMode Photo, a call for Photo without force returns without any
        // HTTP traffic.
        if (_lastMode == captureMode && !force)
        {
            Log($"[GoProCapture] SetMode skipped — already in {captureMode}");
            return;
        }

        Log($"[GoProCapture] SetMode → {captureMode} (isVideo={captureMode == CaptureMode.Video})");
        // Any mode other than Video is sent as photo mode (false).
        var success = await PlatformChangeModeAsync(captureMode == CaptureMode.Video);
        if (!success)
        {
            Log($"[GoProCapture] SetMode FAILED → {captureMode}; camera mode unchanged, not cached");
            return;
        }
        // Cached only on success, so a failed change is retried in full on the next call.
        _lastMode = captureMode;
    }

    /// <summary>
    /// Overridable hook; the default sends the change through the HTTP helper.
    /// </summary>
    protected virtual Task<bool> PlatformChangeModeAsync(bool isVideo) =>
        GoProHttpHelper.ChangeModeAsync(isVideo);

    public override Task GetReadyForCaptureAsync()
    {
        // Both flags set means the fallback card shows "Ready..." until TakePhotoAsync or
        // StopVideoAsync clears _captureBusy, or StartVideoAsync clears the ready flag.
        _captureBusy = true;
        _captureStatusReady = true;
        Log("[GoProCapture] GetReadyForCapture — captureBusy=true");
        return Task.CompletedTask;
    }

    /// <summary>
    /// No-op hooks. TakePhotoAsync and StopVideoAsync call Pause after taking the gate, and their
    /// finally blocks always make the matching Resume call.
    /// </summary>
    protected virtual void PauseKeepAlive() { }
    protected virtual void ResumeKeepAlive() { }

    public override async Task<CaptureResult> TakePhotoAsync(PhotoCaptureOptions? options = null, CancellationToken ct = default)
    {
        // Waiting happens before the try, so cancellation during the wait propagates to the caller
        // without releasing a gate it never took.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        _captureBusy = true;
        PauseKeepAlive();
        Log("[GoProCapture] TakePhoto — captureBusy=true");

        string? partialDownloadPath = null;
        try
        {
            Log("[GoProCapture] TakePhoto → ShutterStart...");
            var ok = await GoProHttpHelper.ShutterStartAsync(ct);
            Log($"[GoProCapture] ShutterStart result: {ok}");
            if (!ok)
                return FailResult(CaptureMode.Photo, "Shutter start command failed");

            Log("[GoProCapture] Waiting 3s for GoPro to process photo...");
            // Fixed delay before querying the camera; cancellation here lands in the
            // OperationCanceledException catch and returns CanceledByUser instead of throwing.
            await Task.Delay(3000, ct);

            Log("[GoProCapture] GetLastMediaFile...");
            // The filter makes this pick the newest photo file, skipping newer video files.
            var lastFile = await GoProHttpHelper.GetLastMediaFileAsync(ct, GoProHttpHelper.IsPhotoFileName);
            if (lastFile is null)
            {
                Log("[GoProCapture] GetLastMediaFile returned null");
                return FailResult(CaptureMode.Photo, "No media found after photo");
            }

            var (dir, name) = lastFile.Value;
            Log($"[GoProCapture] Last media: {dir}/{name}");

            // Saved under the camera's own file name in the app cache, so a repeated name
            // overwrites the earlier file.
            var targetPath = Path.Combine(FileSystem.CacheDirectory, name);
            Log($"[GoProCapture] Downloading to: {targetPath}");
            // Set before the download starts, so any failure, cancellation or exception from here
            // on deletes the file in finally.
            partialDownloadPath = targetPath;
            var dlResult = await GoProHttpHelper.DownloadMediaAsync(dir, name, targetPath, ct);
            Log($"[GoProCapture] Download result: {dlResult.Success}");
            if (!dlResult.Success)
                return FailResult(CaptureMode.Photo, "Download failed");

            var bytes = await FileHelper.ReadAllBytesAsync(targetPath, ct);
            // Cleared only after the bytes are read, so only a fully successful capture keeps the
            // file; the result carries bytes and no path.
            partialDownloadPath = null; // success — don't delete it
            Log($"[GoProCapture] Photo ready — {bytes.Length / 1024}KB");
            return new CaptureResult(true, CaptureResultCode.Success, _id, CaptureMode.Photo, null, bytes, DateTimeOffset.Now, "");
        }
        catch (OperationCanceledException)
        {
            _captureBusy = false;
            return CaptureResult.CanceledByUser(_id);
        }
        catch (Exception ex)
        {
            Log($"[GoProCapture] TakePhoto exception: {ex.Message}");
            return FailResult(CaptureMode.Photo, ex.Message);
        }
        finally
        {
            // Nuke any half-downloaded file.
            if (partialDownloadPath is not null)
            {
                // Delete errors are swallowed so cleanup cannot replace the result already being
                // returned.
                try { FileHelper.Delete(partialDownloadPath); }
                catch { }
            }
            ResumeKeepAlive();
            _captureBusy = false;
            Log("[GoProCapture] TakePhoto complete — captureBusy=false");
            _gate.Release();
        }
    }

    public override async Task StartVideoAsync(VideoCaptureOptions options, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A second start while recording returns normally and sends nothing.
            if (_recording) return;
            _captureBusy = true;
            // Clearing the ready flag makes the fallback card show "Capturing..." while _recording
            // is true.
            _captureStatusReady = false;
            _recording = true;
            Log("[GoProCapture] StartVideo — captureBusy=true");
            try
            {
                // A false shutter result resets the flags and returns without an exception; a
                // thrown error resets them and rethrows.
                if (!await GoProHttpHelper.ShutterStartAsync(ct)) { _recording = false; _captureBusy = false; }
            }
            catch { _recording = false; _captureBusy = false; throw; }
        }
        finally { _gate.Release(); }
    }

    public override async Task<CaptureResult> StopVideoAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        PauseKeepAlive();
        try
        {
            // Throwing inside the try still runs finally, so the gate is released and the
            // keep-alive resumed.
            if (!_recording) throw new InvalidOperationException("No active video recording.");

            Log("[GoProCapture] StopVideo — downloading...");
            await GoProHttpHelper.ShutterStopAsync(ct);
            // Cleared right after the stop command, so during the wait and download the card shows
            // "Downloading..." (busy, not ready, not recording).
            _recording = false;

            await Task.Delay(2000, ct);

            var lastFile = await GoProHttpHelper.GetLastMediaFileAsync(ct, GoProHttpHelper.IsVideoFileName);
            if (lastFile is null)
                return FailResult(CaptureMode.Video, "No video file found after stop");

            var (dir, name) = lastFile.Value;
            var targetPath = Path.Combine(FileSystem.CacheDirectory, name);
            var dlResult = await GoProHttpHelper.DownloadMediaAsync(dir, name, targetPath, ct);
            // Unlike TakePhotoAsync, failures and cancellation here propagate, and a partial
            // download is left in place.
            if (!dlResult.Success) return FailResult(CaptureMode.Video, "Download failed");

            var bytes = await File.ReadAllBytesAsync(targetPath, ct);
            // The video file is kept, and its cache path is returned alongside the bytes.
            return new CaptureResult(true, CaptureResultCode.Success, _id, CaptureMode.Video, targetPath, bytes, DateTimeOffset.Now, "");
        }
        finally
        {
            ResumeKeepAlive();
            _captureBusy = false;
            Log("[GoProCapture] StopVideo complete — captureBusy=false");
            _gate.Release();
        }
    }

    public override void Start() { }

    public override void Stop()
    {
        if (_recording)
        {
            // _recording stays set so a later StopVideoAsync can still stop the camera and fetch
            // the clip; only live view ends.
            Log("[GoProCapture] Stop while recording — recording kept for StopVideoAsync");
        }

        ForceStopLiveView();
    }

    public override Task StartLiveViewAsync()
    {
        // Skip if preview loop is already running
        if (_previewCts is not null && !_previewCts.IsCancellationRequested)
        {
            Log("[GoProPreview] Preview loop already running, skipping");
            return Task.CompletedTask;
        }

        _forceStop = false;
        _previewCts = new CancellationTokenSource();
        // The loop is started without being awaited; errors inside it are logged by the loop
        // itself.
        _ = Task.Run(() => PreviewLoopAsync(_previewCts.Token));
        return Task.CompletedTask;
    }

    public override Task StopLiveViewAsync()
    {
        // Live view is ended only by ForceStopLiveView, which Stop and DisposeAsync call.
        Log("[GoProPreview] StopLiveViewAsync called — ignored (singleton preview)");
        return Task.CompletedTask;
    }

    protected void ForceStopLiveView()
    {
        // The flag is set before cancelling so the loop will not begin another stream. Nulling the
        // source lets a later StartLiveViewAsync start a fresh loop.
        _forceStop = true;
        _previewCts?.Cancel();
        _previewCts = null;
        _streamStarted = false;
        Log("[GoProPreview] ForceStopLiveView — stream stopped");
    }

    // ---- Polling orchestration ----

    private async Task PreviewLoopAsync(CancellationToken ct)
    {
        // Every 250 ms the loop runs the stream if the state is Connected and no force stop is
        // set. RunStreamAsync returning or failing (other than cancellation) simply leads to
        // another attempt after the delay.
        Log("[GoProPreview] Preview loop started");

        // Started with CancellationToken.None so the watchdog task always begins and ends itself
        // by observing ct.
        var watchdog = Task.Run(() => FallbackWatchdogAsync(ct), CancellationToken.None);

        while (!ct.IsCancellationRequested)
        {
            if ((_deviceConnectionState == GoProConnectionState.Connected) && !_forceStop)
            {
                try
                {
                    await RunStreamAsync(ct);
                }
                catch (OperationCanceledException) { break; }
                catch (Exception ex)
                {
                    Log($"[GoProPreview] Stream error: {ex.Message}");
                }
            }

            try
            {
                await Task.Delay(250, ct);
            }
            catch (OperationCanceledException) { break; }
        }

        // The loop finishes only after the watchdog has stopped, so no fallback frame is raised
        // after the loop ends.
        try { await watchdog; } catch (OperationCanceledException) { }

        Log("[GoProPreview] Preview loop ended");
    }

    private async Task FallbackWatchdogAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(250, ct);
            }
            catch (OperationCanceledException) { break; }

            var lastFrame = Interlocked.Read(ref _lastStreamFrameTicks);
            // For example, with the last frame at tick 10,000, a check at 10,500 stays quiet and
            // one at 10,750 or later emits a fallback frame. With no stream, fallback frames
            // arrive about every 250 ms.
            if (Environment.TickCount64 - lastFrame >= 750)
                EmitFallbackFrame();
        }
    }

    protected void EmitStreamFrame(PreviewFrame frame)
    {
        // Recording the time first keeps the watchdog from drawing a fallback frame while real
        // frames flow.
        Interlocked.Exchange(ref _lastStreamFrameTicks, Environment.TickCount64);
        RaisePreviewFrameReady(frame);
    }

    /// <summary>
    /// The default returns at once, so without an override the preview consists only of fallback
    /// frames.
    /// </summary>
    protected virtual Task RunStreamAsync(CancellationToken ct) => Task.CompletedTask;

    // ---- Fallback preview ----

    public override async ValueTask DisposeAsync()
    {
        // Taking and releasing the gate waits for any capture in progress to finish before
        // disposal completes.
        ForceStopLiveView();
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        { }
        finally { _gate.Release(); }
        GC.SuppressFinalize(this);
    }

    private void EmitFallbackFrame()
    {
        // Renders a 640x480 card and encodes it as JPEG at quality 80 under the static lock; any
        // error is logged and no frame is raised.
        try
        {
            byte[] jpegBytes;
            lock (_skiaLock)
            {
                using var surface = SKSurface.Create(new SKImageInfo(640, 480, SKColorType.Rgba8888));
                var canvas = surface.Canvas;
                DrawFallbackCanvas(canvas, 640, 480);

                using var image = surface.Snapshot();
                using var data = image.Encode(SKEncodedImageFormat.Jpeg, 80);
                jpegBytes = data.ToArray();
            }
            RaisePreviewFrameReady(new PreviewFrame(jpegBytes, 640, 480, 0L, 0, false, false, 0));
        }
        catch (Exception ex)
        {
            Log($"[GoProPreview] EmitFallbackFrame error: {ex.Message}");
        }
    }

    private void DrawFallbackCanvas(SKCanvas canvas, int width, int height)
    {
        // Read once so the dot color and the label always describe the same state.
        var connState = _deviceConnectionState;
        var bgColor = new SKColor(30, 30, 30);
        canvas.Clear(bgColor);

        // Connected is green, Disconnected and Error are red, WifiLost is orange, and every other
        // state is amber.
        SKColor statusColor = connState switch
        {
            GoProConnectionState.Connected => new SKColor(76, 175, 80),
            GoProConnectionState.Disconnected => new SKColor(244, 67, 54),
            GoProConnectionState.Error => new SKColor(244, 67, 54),
            GoProConnectionState.WifiLost => new SKColor(255, 152, 0),
            _ => new SKColor(255, 193, 7)
        };

        using var titleFont = new SKFont(SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright), 36, 1, 0);
        using var titlePaint = new SKPaint { Color = SKColors.White, IsAntialias = true };
        var titleText = "GoPro";
        // Centered horizontally: x = (640 − text width) / 2, with the baseline at 80.
        canvas.DrawText(titleText, (width - titleFont.MeasureText(titleText, null)) / 2, 80, titleFont, titlePaint);

        using var dotPaint = new SKPaint { Color = statusColor, IsAntialias = true };
        // The dot sits at x = 240 and y = 140, just left of the status text, which starts at x =
        // 260 with its baseline at 148.
        canvas.DrawCircle(width / 2f - 80, 140, 10, dotPaint);

        using var statusFont = new SKFont(SKTypeface.FromFamilyName("Arial"), 24, 1, 0);
        using var statusPaint = new SKPaint { Color = statusColor, IsAntialias = true };
        var stateStr = connState switch
        {
            GoProConnectionState.Connected => "Connected",
            GoProConnectionState.Disconnected => "Disconnected",
            GoProConnectionState.Scanning => "Scanning...",
            GoProConnectionState.ScanComplete => "Scan Complete",
            GoProConnectionState.TestingConnection => "Testing...",
            GoProConnectionState.ConnectingBle => "Connecting BLE...",
            GoProConnectionState.ReadingCredentials => "Reading Credentials...",
            GoProConnectionState.EnablingWifiAp => "Enabling WiFi AP...",
            GoProConnectionState.ConnectingWifi => "Connecting WiFi...",
            GoProConnectionState.WifiLost => "WiFi Lost",
            GoProConnectionState.Error => "Error",
            _ => connState.ToString()
        };
        canvas.DrawText(stateStr, width / 2f - 60, 148, statusFont, statusPaint);

        using var infoFont = new SKFont(SKTypeface.FromFamilyName("Arial"), 20, 1, 0);
        using var infoPaint = new SKPaint { Color = new SKColor(180, 180, 180), IsAntialias = true };
        // Info rows start at baseline 210 and step 34 px each: Mode at 210, then REC (if
        // recording) at 244, and so on.
        float y = 210;
        const float lineH = 34f;

        string modeStr = _lastMode switch
        {
            CaptureMode.Photo => "Photo",
            CaptureMode.Video => "Video",
            _ => "-"
        };
        DrawInfoLine(canvas, infoFont, infoPaint, "Mode:", modeStr, width, ref y, lineH);

        if (_recording)
        {
            using var recPaint = new SKPaint { Color = new SKColor(244, 67, 54), IsAntialias = true };
            // Drawn 6 px above the baseline to sit level with the REC text.
            canvas.DrawCircle(width / 2f - 80, y - 6, 8, recPaint);
            using var recFont = new SKFont(SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright), 20, 1, 0);
            using var recTextPaint = new SKPaint { Color = new SKColor(244, 67, 54), IsAntialias = true };
            canvas.DrawText("REC", width / 2f - 60, y, recFont, recTextPaint);
            y += lineH;
        }

        if (_captureBusy)
        {
            // Ready takes precedence; otherwise recording shows "Capturing...", and anything else
            // shows "Downloading...".
            var statusStr = _captureStatusReady ? "Ready..." : _recording ? "Capturing..." : "Downloading...";
            DrawInfoLine(canvas, infoFont, infoPaint, "Status:", statusStr, width, ref y, lineH);
        }

        DrawInfoLine(canvas, infoFont, infoPaint, "Stream:", _streamStarted ? "Active" : "Inactive", width, ref y, lineH);
        // An empty label centers the value; the clock changes on every frame, so successive
        // fallback frames visibly differ.
        DrawInfoLine(canvas, infoFont, infoPaint, "", DateTime.Now.ToString("HH:mm:ss"), width, ref y, lineH);
    }

    private static void DrawInfoLine(SKCanvas canvas, SKFont font, SKPaint paint, string label, string value, int canvasWidth, ref float y, float lineH)
    {
        // With a label, the label is drawn in gray at center − 80 and the value at center. The
        // paint is cloned so the caller's paint color stays unchanged. y advances by lineH in both
        // branches.
        float cx = canvasWidth / 2f;
        if (!string.IsNullOrEmpty(label))
        {
            using var labelPaint = paint.Clone();
            labelPaint.Color = new SKColor(120, 120, 120);
            canvas.DrawText(label, cx - 80, y, font, labelPaint);
            canvas.DrawText(value, cx, y, font, paint);
        }
        else
        {
            canvas.DrawText(value, cx - (font.MeasureText(value, null) / 2), y, font, paint);
        }
        y += lineH;
    }

    /// <summary>
    /// Failures all use UnknownError with no path or bytes, carrying only the message.
    /// </summary>
    protected CaptureResult FailResult(CaptureMode mode, string message) =>
        new(false, CaptureResultCode.UnknownError, _id, mode, null, null, DateTimeOffset.Now, message);
}
