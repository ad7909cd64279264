/*
 * Part of a DSLR capture device that records download and disconnect diagnostics as app telemetry,
 * maps EXIF orientation and mirror modes for previews, and runs the timed video recording flow.
 * RecordVideoAsync starts recording and waits in short slices while watching the connection. It
 * then calls StopVideoAsync, which takes _gate, suspends live-view MTP traffic, runs the stop
 * thread with a timeout, and waits on _videoReadyTcs for the downloaded file path before reading
 * the file. On cancellation, CleanupAfterRecordCancelAsync stops a recording that is still running
 * without downloading it and takes Canon SDK cameras out of movie mode. Shared flags such as
 * _recording, _suspendLiveViewMtp and _recordFlowActive are reset in finally blocks, so
 * GetStallReason and later calls see a consistent state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using BaseCameraDevice;
using EOSControl;
using EOSControl.Canon;
using EOSControl.Nikon;
using ImageMagick;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;

public partial class DslrDevice : CaptureDeviceBase, IDslrAdvancedSettings
{
    /// <summary>
    /// Records the outcome of one file download: the size on disk, transfer statistics from an MTP
    /// camera's LastTransfer, and an error code. It updates camera health and the current op name.
    /// A camera_download_incomplete event is logged only when the download failed, or succeeded
    /// after incomplete attempts. For example, with no error and xfer.IncompleteAttempts = 2,
    /// errCode becomes the hex FirstFailureCode and the outcome is "recovered".
    /// </summary>
    void RecordDownload(BaseCameraDevice.ICameraDevice cam, string media, bool forCapture,
        string? filePath, long ms, Exception? error, bool awaitingReannounce = false)
    {
        // The whole body is wrapped in a catch-all, so diagnostics can never throw back into the
        // download path.
        try
        {
            // -1 means no size could be read: the path is empty, the file is absent, or the
            // FileInfo call threw.
            long bytes = -1;
            try
            {
                if (!string.IsNullOrEmpty(filePath) && new System.IO.FileInfo(filePath).Exists)
                    bytes = new System.IO.FileInfo(filePath).Length;
            }
            catch { }

            // Only BaseMTPCamera exposes LastTransfer. For other devices xfer is null, and the ??
            // defaults apply (-1 expected bytes, 1 attempt).
            var canonCam = cam as BaseMTPCamera;
            var xfer = canonCam?.LastTransfer;
            bool ok = error == null;
            // On failure the code comes from DescribeCaptureError. On success it is the first
            // failure code as eight hex digits, but only when earlier attempts were incomplete;
            // otherwise it is empty. For example, FirstFailureCode 0x2019 gives "0x00002019".
            string errCode = !ok ? DescribeCaptureError(error!).code
                : (xfer != null && xfer.IncompleteAttempts > 0
                    ? $"0x{xfer.FirstFailureCode:X8}" : "");

            // Only capture downloads replace _lastDownload; other downloads still update health
            // state and telemetry.
            if (forCapture)
                _lastDownload = new DownloadInfo(
                    media, bytes, xfer?.ExpectedBytes ?? -1, xfer?.Attempts ?? 1,
                    errCode, ms);

            // retry ile kurtarılan eksik transfer de kayda geçer
            bool incWithData = ok && xfer != null && xfer.IncompleteAttempts > 0;
            // Three outcomes: a failure records a transfer error, a recovered transfer records
            // transfer_recovered with the hex code, and a clean transfer marks the camera healthy.
            if (!ok) NoteCameraError("transfer", error, null);
            else if (incWithData)
            {
                NoteCameraError("transfer_recovered", null, errCode);
                // For Nikon cameras, a recovered transfer sets _staleNikonEventUntilTicks to now
                // plus 5 seconds in Stopwatch ticks (5000 ms × Frequency / 1000). Interlocked
                // makes the 64-bit write atomic for readers on other threads.
                if (cam is NikonBase)
                    Interlocked.Exchange(ref _staleNikonEventUntilTicks, Stopwatch.GetTimestamp() + 5000L * Stopwatch.Frequency / 1000);
            }
            else NoteCameraOk();
            SetOp(ok ? "transfer_done" : "transfer_failed");

            // Clean downloads stop here; the timestamp and the telemetry event below are only for
            // failed or recovered transfers.
            bool incomplete = !ok || incWithData;
            if (!incomplete) return;
            _lastDownloadIncompleteUtc = DateTime.UtcNow;

            // The telemetry service is resolved lazily and cached in _telemetry; if it resolves to
            // null, logging is skipped by the null-conditional call.
            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_download_incomplete",
            ("camera_model", cam?.DeviceName ?? ""),
            ("media", media),
            ("for_capture", forCapture),
            ("outcome", ok ? "recovered" : awaitingReannounce ? "awaiting_reannounce" : "failed"),
            ("expected_bytes", xfer?.ExpectedBytes ?? -1),
            ("first_read_bytes", xfer?.FirstFailureBytesRead ?? -1),
            ("file_bytes", bytes),
            ("attempts", xfer?.Attempts ?? 0),
            ("incomplete_attempts", xfer?.IncompleteAttempts ?? 0),
            ("error_code", errCode),
            ("error_type", error == null ? "" : DescribeCaptureError(error).type),
            ("failed_chunk", xfer?.FirstFailureChunk ?? -1),
            ("chunk_size", xfer?.ChunkSize ?? 0),
            ("end_transfer_rc", xfer == null ? "" : $"0x{xfer.FirstFailureEndHResult:X8}"),
            ("busy_retries", xfer?.FirstFailureBusyRetries ?? -1),
            ("com_errors", xfer?.ComErrors ?? 0),
            ("com_error", xfer != null && xfer.LastComHResult != 0 ? $"0x{xfer.LastComHResult:X8}" : ""),
            ("download_ms", (int)ms),
            ("captures", _captureOkCount),
            ("connected_s", (int)(DateTime.UtcNow - _createdUtc).TotalSeconds));
        }
        catch { }
    }

    // bağlantı kopma tanılaması: kopma anındaki işlem/durum kayda geçiyor.
    public override void NotifyDisconnected()
    {
        // Logs one camera_disconnected event with the operation in progress, how long it had run,
        // and the ages of recent events. Exceptions are swallowed so that disconnect handling goes
        // on.
        try
        {
            var now = DateTime.UtcNow;
            // Secs gives whole seconds since a timestamp, or -1 when the timestamp was never set.
            // For example, a last capture 12.7 s ago gives 12.
            int Secs(DateTime? at) => at.HasValue
                ? (int)(now - at.Value).TotalSeconds : -1;
            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_disconnected",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("op", _currentOp),
                ("op_ms", (int)(now - _currentOpSinceUtc).TotalMilliseconds),
                ("connected_s", Secs(_createdUtc)),
                ("captures", _captureOkCount),
                ("since_last_capture_s", Secs(_lastCaptureOkUtc)),
                ("last_error_code", _lastErrorCode),
                ("last_error_where", _lastErrorWhere),
                ("since_last_error_s", Secs(_lastErrorUtc)),
                ("busy_streak_s", Secs(_busySinceUtc)),
                ("since_download_incomplete_s", Secs(_lastDownloadIncompleteUtc)),
                ("dead_session_rounds", _deadSessionRounds),
                ("battery_level", BatteryLevel ?? -1));
        }
        catch { }
    }

    /// <summary>
    /// İstenmeden gelen transferi kayda geçirir.
    /// </summary>
    void ReportUnrequestedTransfer(string media, string action)
    {
        // Logs which medium arrived without being requested and what action was taken; any logging
        // failure is swallowed.
        try
        {
            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_unrequested_transfer",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("media", media),
                ("action", action));
        }
        catch { }
    }

    /// <summary>
    /// Uzantı bir video kapsayıcısı mı.
    /// </summary>
    static bool IsMovieFormat(string ext) =>
        ext is "mp4" or "mov" or "avi" or "mts" or "m2ts" or "mxf";
    /// <summary>
    /// Accepts an extension with or without a leading dot, in any letter case. It returns true only
    /// if the extension matches an ImageMagick format name and is not a video container. For
    /// example, ".JPG" becomes "jpg" and matches, while "mov" is rejected before the format lookup.
    /// </summary>
    public bool IsValidFormat(string fileExtension)
    {
        fileExtension = fileExtension.TrimStart('.').ToLower();
        // The list of format names is rebuilt from the MagickFormat enum on every call.
        var validFormats = Enum.GetNames(typeof(MagickFormat))
            .Select(f => f.ToLower())
            .ToList();

        var movieFiles = new List<string> { "mp4", "mov", "avi", "mts", "m2ts", "mxf" };
        if (movieFiles.Contains(fileExtension))
            return false;
        return validFormats.Contains(fileExtension);
    }

    /// <summary>
    /// Any value other than the three rotations maps to 0 degrees.
    /// </summary>
    static int MapToRotationDegreesInt(CameraRotation r) => r switch
    {
        CameraRotation.Rotate90 => 90,
        CameraRotation.Rotate180 => 180,
        CameraRotation.Rotate270 => 270,
        _ => 0,
    };

    /// <summary>
    /// C# % keeps the sign of the dividend, so negative results are shifted up by 360: -90 stays
    /// -90 and then becomes 270, and 450 gives 90.
    /// </summary>
    static int NormalizeRotationDegrees(int degrees)
    {
        var normalized = degrees % 360;
        return normalized < 0 ? normalized + 360 : normalized;
    }

    /// <summary>
    /// Turns the image's EXIF orientation into a clockwise rotation plus flips for the preview.
    /// TopLeft and any unlisted orientation keep all three defaults. A vertical mirror is expressed
    /// as a 180° rotation plus a horizontal flip, so flipV stays false in every case.
    /// </summary>
    static void GetExifPreviewAdjustments(MagickImage image, out int rotationCw, out bool flipH, out bool flipV)
    {
        rotationCw = 0; flipH = false; flipV = false;
        switch (image.Orientation)
        {
            case Orientation.TopRight: flipH = true; break;
            case Orientation.BottomRight: rotationCw = 180; break;
            case Orientation.BottomLeft: rotationCw = 180; flipH = true; break;
            case Orientation.LeftTop: rotationCw = 270; flipH = true; break;
            case Orientation.RightTop: rotationCw = 90; break;
            case Orientation.RightBottom: rotationCw = 90; flipH = true; break;
            case Orientation.LeftBottom: rotationCw = 270; break;
        }
    }

    /// <summary>
    /// Mirrors the image in place, where Flop swaps left and right and Flip swaps top and bottom,
    /// and returns the same instance. Any other mode leaves the image unchanged.
    /// </summary>
    MagickImage ApplyMirror(PreviewMirrorMode mode, MagickImage image)
    {
        switch (mode)
        {
            case PreviewMirrorMode.MirrorHorizontal:
                image.Flop();
                break;
            case PreviewMirrorMode.MirrorVertical:
                image.Flip();
                break;
        }
        return image;
    }
    /// <summary>
    /// Uses double-checked initialization. The fast path skips the gate once _initialized is set,
    /// and the check is repeated after taking _gate so that concurrent callers initialize only
    /// once.
    /// </summary>
    async Task EnsureInitialized()
    {                                                                                                
        if (_initialized) return;                                                                    

        await _gate.WaitAsync().ConfigureAwait(false);                                               
        try
        {
            if (_initialized) return;

            // A leftover live-view thread is told to stop through _liveviewrunning and its
            // reference is dropped; the thread is not joined here.
            if (_liveViewThread != null)
            { _liveviewrunning = false; _liveViewThread = null; }

            _initialized = true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Runs a full timed recording (start, wait, then stop and download) and reports exactly one
    /// video telemetry result, however the flow ends. videoStage moves from start to record to
    /// stop, so failures are tagged with the step that threw.
    /// </summary>
    public override async Task<CaptureResult> RecordVideoAsync(VideoCaptureOptions options, TimeSpan videoTime, CancellationToken ct)
    {
        var swVideo = Stopwatch.StartNew();
        _lastDownload = null;
        SetOp("video");
        string videoStage = "start";
        long videoStartLagMs = -1;
        bool videoDisconnected = false;
        try
        {
            _recordFlowActive = true; // izolasyon için
            var swTotal = Stopwatch.StartNew();
            await StartVideoAsync(options, ct);
            var startElapsed = swTotal.Elapsed;
            // The start latency is kept for the telemetry report even if later steps fail.
            videoStartLagMs = (long)startElapsed.TotalMilliseconds;
            videoStage = "record";
            BeginRecordingAspectWindow();

            // Bekleme = istenen süre (ya da daha kısa MaxDuration) eksi durdurma payı; en az 1 sn.
            TimeSpan wait = (options?.MaxDuration is { } d && d < videoTime) ? d : videoTime;
            // For example, a 10 s request with no MaxDuration and a 500 ms stop lead waits 9.5 s;
            // a 1.2 s request would give 0.7 s, which is raised to 1 s.
            var safeWait = wait - TimeSpan.FromMilliseconds(StopLeadMs);
            if (safeWait < TimeSpan.FromSeconds(1)) safeWait = TimeSpan.FromSeconds(1);

            Trace.WriteLine($"[DSLRVID] kayıt sıfırdan {startElapsed.TotalMilliseconds:0} ms sonra başladı; {safeWait.TotalSeconds:0.0} sn sonra durdurulacak (istenen {wait.TotalSeconds:0.0} sn, durdurma payı {StopLeadMs} ms)");
            wait = safeWait;

            Trace.WriteLine($"[DSLRVID] RecordVideoAsync bekleme basladi ({wait.TotalSeconds:0.0} sn)");

            // Bekleme, kayıt sırasındaki USB bağlantı kesilmesini ~250 ms içinde
            // fark edecek parçalara bölünüyor.
            bool koptu = false;
            var swWait = Stopwatch.StartNew();
            // Each slice lasts 250 ms, or the remaining time if that is shorter, so the loop ends
            // close to the wait target. Cancelling ct makes Task.Delay throw into the
            // OperationCanceledException handler.
            while (swWait.Elapsed < wait)
            {
                var left = wait - swWait.Elapsed;
                await Task.Delay(left < TimeSpan.FromMilliseconds(250) ? left : TimeSpan.FromMilliseconds(250), ct);
                if (thisCameraDevice == null || !thisCameraDevice.IsConnected)
                {
                    koptu = true;
                    Trace.WriteLine($"[DSLRVID] 🔴 RecordVideoAsync: kamera kayit sirasinda KOPTU " +
                        $"({swWait.Elapsed.TotalSeconds:0.0} sn sonra) — bekleme kesiliyor");
                    break;
                }
            }

            Trace.WriteLine($"[DSLRVID] RecordVideoAsync bekleme bitti (koptu={koptu}) -> StopVideoAsync cagriliyor");
            videoDisconnected = koptu;

            // Stop is attempted even after a disconnect; StopVideoAsync detects the lost
            // connection and returns a failure without sending a camera command.
            videoStage = "stop";
            SetOp("video_stop");
            EndRecordingAspectWindow();
            var result = await StopVideoAsync(ct);
            ReportVideoResult(result.Success ? "ok" : "stop_failed", videoStage, swVideo,
                videoStartLagMs, videoDisconnected,
                result.ResultCode.ToString(), null);
            // Only a successful stop counts as a capture in the health counters.
            if (result.Success) { _lastCaptureOkUtc = DateTime.UtcNow; _captureOkCount++; NoteCameraOk(); }
            return result;
        }
        catch (OperationCanceledException)
        {
            Trace.WriteLine("[DSLRVID] kayıt akışı İPTAL edildi — kamera kayıtta kalmış olabilir, temizleniyor");
            // Cancellation can land during start or during the wait, so the camera is stopped
            // without downloading the file, and the result is reported as canceled rather than
            // failed.
            await CleanupAfterRecordCancelAsync().ConfigureAwait(false);
            ReportVideoResult("canceled", videoStage, swVideo, videoStartLagMs, videoDisconnected, "", null);
            return CaptureResult.CanceledByUser(_id);
        }
        catch (Exception ex)
        {
            ReportVideoResult(videoStage + "_failed", videoStage, swVideo, videoStartLagMs,
                videoDisconnected, "", ex);
            NoteCameraError("video_" + videoStage, ex, null);
            // An AggregateException is unwrapped so that an incomplete MTP transfer maps to the
            // CameraErrorVideoTransferFailed message key; any other error passes its own message
            // through.
            var root = ex is AggregateException ag && ag.InnerException != null
                ? ag.InnerException : ex;
            return new CaptureResult(Success: false, ResultCode: CaptureResultCode.ServerError,
                DeviceInfo: _id, Mode: CaptureMode.Video, null, null,
                DateTimeOffset.Now, ErrorMessage: root is MtpTransferIncompleteException
                    ? "CameraErrorVideoTransferFailed" : ex.Message);
        }
        finally
        {
            // The aspect window is closed again here so that an early exception still closes it.
            // _recording is forced off so the next flow does not begin in a recording state.
            EndRecordingAspectWindow();
            _recordFlowActive = false;
            if (_recording)
            {
                Trace.WriteLine("[DSLRVID] ⚠ kayıt akışı bitti ama _recording açık kalmıştı — sıfırlandı");
                _recording = false;
            }
        }
    }

    /// Kayıt başlatma iptalinde kamerayı kayıtta bırakmamak için güvenli durdurma.
    async Task CleanupAfterRecordCancelAsync()
    {
        // If the start work behind _recordStartTcs is still pending, it is awaited for at most
        // PrepExpiryAfterDueMs, so that _recording reflects whether recording actually began.
        var startTask = _recordStartTcs?.Task;
        if (startTask != null && !startTask.IsCompleted)
        {
            Trace.WriteLine("[DSLRVID] iptal: kayıt başlatma işi sürüyor, bitmesi bekleniyor (≤3 sn)");
            try { await Task.WhenAny(startTask, Task.Delay(PrepExpiryAfterDueMs)).ConfigureAwait(false); } catch { }
        }

        // The stop command is sent only when recording is active and the camera is connected, and
        // only if it is not a Canon SDK camera whose EVF is wedged.
        if (_recording && thisCameraDevice != null && thisCameraDevice.IsConnected &&
            thisCameraDevice is not CanonSDKBase { Camera.IsEvfWedged: true })
        {
            isWaitVideo = false;
            // Completing the ready TCS with null releases any waiter that expects a video path.
            _videoReadyTcs?.TrySetResult(null);
            _videoReadyTcs = null;
            bool gateTaken = false;
            try
            {
                // The wait for the gate is bounded; the stop goes ahead even if the gate was not
                // obtained, and the gate is released only if it was taken.
                gateTaken = await _gate.WaitAsync(PrepExpiryAfterDueMs).ConfigureAwait(false);
                _suspendLiveViewMtp = true;
                // As in StopVideoAsync, live-view MTP traffic is suspended and given 400 ms to
                // quiet down before the stop command.
                await Task.Delay(400).ConfigureAwait(false);
                var stopThread = StopRecordVideo();
                // StopRecordVideo returns a thread; Join runs on the thread pool, so waiting up to
                // StopRecordTimeoutMs does not block the caller's thread.
                var finished = await Task.Run(() => stopThread.Join(StopRecordTimeoutMs)).ConfigureAwait(false);
                Trace.WriteLine($"[DSLRVID] iptal: kayıt durdurma komutu {(finished ? "TAMAMLANDI" : $"{StopRecordTimeoutMs} ms içinde BİTMEDİ")} (kilit {(gateTaken ? "alındı" : "ALINAMADI")}; dosya indirilmeyecek)");
            }
            catch (Exception ex) { Trace.WriteLine("[DSLRVID] ⚠ iptal: kayıt durdurulamadı: " + ex.GetType().Name + ": " + ex.Message); }
            finally { _suspendLiveViewMtp = false; if (gateTaken) _gate.Release(); }
        }
        
        // Whichever branch ran above, all recording state is reset, so no waiter and no live-view
        // suspension outlives the cancel.
        _recording = false;
        isWaitVideo = false;
        _videoReadyTcs?.TrySetResult(null);
        _videoReadyTcs = null;
        _suspendLiveViewMtp = false;

        if (thisCameraDevice is CanonSDKBase canon && thisCameraDevice.IsConnected &&
            !(canon.Camera?.IsEvfWedged ?? false))
        {
            // iptal — film modundan çık.
            Interlocked.Exchange(ref _movieModeEntered, 0);
            // _movieModeEntered is cleared first, then movie mode is exited on a pool thread; an
            // error is only traced.
            try { await Task.Run(() => canon.ExitMovieMode("kayıt iptali")).ConfigureAwait(false); }
            catch (Exception ex) { Trace.WriteLine("[DSLRVID] ⚠ iptal temizliği düştü: " + ex.GetType().Name + ": " + ex.Message); }
        }
    }


    // Önizleme kesilme nedeni
    protected override PreviewStallReason GetStallReason()
    {
        // Checks run in priority order: recording states first, then camera-trigger, movie-switch
        // and capture pauses as Offline. Next comes Initializing, if no good live-view frame has
        // ever arrived (_lastGoodEvfUtc is still default). Anything else counts as InvalidFrames.
        if (_recording) return PreviewStallReason.Recording;
        if (_cameraTriggeredVideoInFlight) return PreviewStallReason.Recording;
        if (_liveViewOffForCameraTrigger) return PreviewStallReason.Offline;
        if (_suspendLiveViewMtp) return PreviewStallReason.Recording;
        if (IsInMovieSwitchWindow()) return PreviewStallReason.Offline;
        if (IsPreviewPausedForCapture()) return PreviewStallReason.Offline;
        if (_lastGoodEvfUtc == default) return PreviewStallReason.Initializing;
        return PreviewStallReason.InvalidFrames;
    }
    /// <summary>
    /// Stops the active recording, waits on _videoReadyTcs for the file path, then reads the file.
    /// A cancel while waiting for _gate rethrows before the try whose finally releases the gate, so
    /// nothing is released or restarted.
    /// </summary>
    public override async Task<CaptureResult> StopVideoAsync(CancellationToken ct)
    {
        Trace.WriteLine($"[DSLRVID] StopVideoAsync GIRDI | _recording={_recording} | cam={(thisCameraDevice == null ? "null" : "var")} | ct.IsCancellationRequested={ct.IsCancellationRequested}");
        var swGate = Stopwatch.StartNew();
        try
        {
            await _gate.WaitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            swGate.Stop();
            Trace.WriteLine($"[DSLRVID] 🔴 StopVideoAsync _gate BEKLERKEN IPTAL EDILDI ({swGate.ElapsedMilliseconds} ms) — durdurma HIC CALISMADI");
            throw;
        }
        swGate.Stop();
        Trace.WriteLine($"[DSLRVID] StopVideoAsync _gate alindi ({swGate.ElapsedMilliseconds} ms)");
        try
        {
            // A missing recording or device throws, and the catch below turns that into a failed
            // CaptureResult.
            if (!_recording || thisCameraDevice == null)
                throw new InvalidOperationException("Aktif bir video kaydı yok.");

            // Önce bağlantı kontrolü: kopmuş kameraya durdurma komutu gönderilmez.
            if (!thisCameraDevice.IsConnected)
            {
                Trace.WriteLine("[DSLRVID] 🔴 StopVideoAsync: kamera KAYIT SIRASINDA KOPMUS — SDK'ya gidilmiyor");
                // Recording state is cleared and waiters are released before the failure is
                // returned, so no caller hangs on the ready TCS.
                _recording = false;
                isWaitVideo = false;
                _videoReadyTcs?.TrySetResult(null);
                _videoReadyTcs = null;
                return new CaptureResult(Success: false,
                    ResultCode: CaptureResultCode.ServerError, DeviceInfo: _id,
                    Mode: CaptureMode.Video, null, null, DateTimeOffset.Now,
                    ErrorMessage: "Camera disconnected during recording");
            }

            // Durdurmadan önce canlı görüntünün MTP trafiğini askıya al.
            _suspendLiveViewMtp = true;
            // This pause lets in-flight live-view requests finish before the stop command is sent.
            await Task.Delay(400, ct).ConfigureAwait(false);
            Trace.WriteLine("[DSLRVID] StopVideoAsync: EVF askiya alindi, kilit serbest — durdurma gonderiliyor");

            Trace.WriteLine("[DSLRVID] StopVideoAsync -> StopRecordVideo cagriliyor");
            var stopThread = StopRecordVideo();
            // A stop that exceeds StopRecordTimeoutMs is abandoned: the thread is left running and
            // the flow returns a timeout failure.
            var stopFinished = await Task.Run(() => stopThread.Join(StopRecordTimeoutMs), ct).ConfigureAwait(false);
            Trace.WriteLine("[DSLRVID] StopVideoAsync -> StopRecordVideo " +
                (stopFinished ? "TAMAMLANDI" : $"{StopRecordTimeoutMs} ms icinde BITMEDI (terk edildi)"));
            
            // _recording goes false once the stop command has been issued, whether or not it
            // finished.
            _recording = false;
            if (!stopFinished)
            {
                isWaitVideo = false;
                _videoReadyTcs?.TrySetResult(null);
                _videoReadyTcs = null;
                return new CaptureResult(Success: false,
                    ResultCode: CaptureResultCode.ServerError, DeviceInfo: _id,
                    Mode: CaptureMode.Video, null, null,
                    DateTimeOffset.Now, ErrorMessage: "Stop recording timed out");
            }

            // The TCS is created only when absent, so one that already exists is reused.
            // RunContinuationsAsynchronously keeps the thread that completes it from running this
            // method's continuation inline.
            if (_videoReadyTcs == null)
                _videoReadyTcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);

            string? videoPath = null;

            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // This delay comes before the timeout is armed, so the total wait is the delay
                // plus VideoReadyTimeoutSeconds.
                await Task.Delay(EvfWarmupMaxNullFrames);

                linkedCts.CancelAfter(TimeSpan.FromSeconds(VideoReadyTimeoutSeconds));
                try
                {
                    // A timeout leaves videoPath null and falls through to the failure result
                    // below; cancellation of ct itself still propagates.
                    videoPath = await _videoReadyTcs.Task.WaitAsync(linkedCts.Token);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    Trace.WriteLine(
                        $"[DSLRVID] StopVideoAsync: video {VideoReadyTimeoutSeconds} sn icinde GELMEDI (timeout). " +
                        "Kamera kayda hic baslamamis olabilir.");
                }
            }

            _videoReadyTcs = null;

            // An empty path is reported with the CanceledByUser code.
            if (string.IsNullOrEmpty(videoPath))
            {
                Trace.WriteLine("[DSLRVID] StopVideoAsync: videoPath BOS -> basarisiz sonuc donuyor");
                return new CaptureResult(Success: false,
                    ResultCode: CaptureResultCode.CanceledByUser, DeviceInfo: _id,
                    Mode: CaptureMode.Video, null, null, DateTimeOffset.Now,
                    ErrorMessage: "videopath is null");
            }

            // The whole video is read into memory and returned together with its path.
            byte[] videoBytes = FileHelper.ReadAllBytes(videoPath);
            var result = new CaptureResult(Success: true,
                ResultCode: CaptureResultCode.Success,
                DeviceInfo: _id, Mode: CaptureMode.Video,
                videoPath, videoBytes, DateTimeOffset.Now, ErrorMessage: "");
            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any other exception becomes a CanceledByUser result that carries the inner message
            // as well; cancellations skip this catch and reach the caller.
            return new CaptureResult(Success: false,
                ResultCode: CaptureResultCode.CanceledByUser, DeviceInfo: _id,
                Mode: CaptureMode.Video, null, null,
                DateTimeOffset.Now, ErrorMessage: ex.Message + " - " + ex.InnerException?.Message);
        }
        finally
        {
            // The gate is released and the MTP suspension lifted before live view is cycled; the
            // stop and restart of live view happen only while the camera is still connected.
            _gate.Release();
            _suspendLiveViewMtp = false;
            if (thisCameraDevice == null || !thisCameraDevice.IsConnected)
                Trace.WriteLine("[DSLRVID] StopVideoAsync finally: kamera kopuk — onizleme yeniden ACILMIYOR");
            else
            {
                await StopLiveViewAsync();
                await StartLiveViewAsync();
            }
        }
    }

    /// <summary>
    /// Blocks synchronously on initialization, then selects this camera in DeviceManager before
    /// raising the ready event, so listeners see it already selected.
    /// </summary>
    public override void Start()
    {
        EnsureInitialized().GetAwaiter().GetResult();
        DeviceManager.SelectedCameraDevice = thisCameraDevice;
        RaiseCameraReady();
    }
    /// <summary>
    /// For Nikon cameras it reads the last live-view prohibition fields and returns. For Canon SDK
    /// cameras it queries storage presence and a shooting-mode diagnostic, and ignores any
    /// exception. Any other device returns at once.
    /// </summary>
    void LogCardStateOnLiveViewFailure(string camName, Exception ex)
    {
        if (thisCameraDevice is EOSControl.Nikon.NikonBase nb)
        {
            int raw = nb.LastLiveViewProhibitionRaw;
            bool known = nb.LastLiveViewProhibitionKnown;
            if (string.IsNullOrEmpty(nb.LastLiveViewProhibition))
            {
                if (known)
                { return; }
            }
            else { _ = nb.LastLiveViewProhibition; }
            return;
        }
        if (thisCameraDevice is not CanonSDKBase canon) return;

        try
        {
            var hasStore = canon.HasStorageVolume();
            // HasStorageVolume yields a nullable bool; null is treated as a card state that could
            // not be read.
            var cardText = hasStore is { } hv ? (hv ? "KART VAR" : "KART YOK") : "KART DURUMU OKUNAMADI";
            canon.GetShootingModeDiagnostic();
        }
        catch (Exception) { }
    }
    public override async Task StartLiveViewAsync()
    {
        // Each request gets an increasing sequence number, taken atomically before any await, and
        // passes it to StartLiveViewCoreAsync after pending preparation is released under the
        // start_lv tag.
        long requestSeq = Interlocked.Increment(ref _liveViewRequestSeq);
        await ReleasePrepForLiveViewChangeAsync("start_lv").ConfigureAwait(false);
        await StartLiveViewCoreAsync(null, requestSeq).ConfigureAwait(false);
    }
}
