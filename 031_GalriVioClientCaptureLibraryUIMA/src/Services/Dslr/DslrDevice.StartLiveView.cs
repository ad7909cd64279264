/*
 * Starts the camera's live-view stream and sends telemetry about captures, video, memory cards,
 * autofocus and live-view failures. StartLiveViewCoreAsync runs under _gate and tries the SDK
 * start up to four times. After that it launches the frame task, the watchdog and a background
 * brightness recovery. When the watchdog fires, it restarts live view through StartLiveViewAsync,
 * unless the EVF warmup window is open or a camera-triggered video is pending. The telemetry
 * reporters share a lazily resolved _telemetry and swallow their own exceptions, and
 * ScheduleNikonCountdownAf publishes a job that TakeNikonCountdownAfAsync later awaits with a time
 * bound.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using BaseCameraDevice;
using BaseCameraDevice.Classes;
using EOSControl.Canon;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;

public partial class DslrDevice
{
    /// <summary>
    /// proceedIf and requestSeq let a queued start drop out after it gets the gate. A requestSeq of
    /// 0 turns the sequence check off; otherwise the check runs before the SDK call and again
    /// between retries.
    /// </summary>
    private async Task StartLiveViewCoreAsync(Func<bool>? proceedIf = null, long requestSeq = 0)
    {
        // The flag is cleared on every call, including the early returns below.
        _liveViewOffForCameraTrigger = false;
        var started = Stopwatch.StartNew();
        string camName = thisCameraDevice?.DeviceName ?? "?";
        // A null device is reported here, before the gate is taken, and the report counts against
        // ReportLiveViewFailure's limit of three.
        if (thisCameraDevice == null)
        {
            ReportLiveViewFailure("start_failed", "camera device is null (removed from device list)");
            return;
        }
        // A recording flag with no active record flow is treated as leftover state and cleared, so
        // the start goes ahead; with an active flow the start is skipped completely.
        if (_recording)
        {
            if (_recordFlowActive)
            {
                return;
            }
            _recording = false;
        }

        SetOp("live_view_start");
        liveViewStartDateTime = DateTime.Now;
        var stEnsure = Stopwatch.StartNew();
        // Initialization and the Nikon init wait come before the gate is taken, so a slow init
        // does not block other gated callers.
        await EnsureInitialized();
        stEnsure.Stop();
        await WaitForNikonInitAsync("canlı görüntü").ConfigureAwait(false);
        var stGate = Stopwatch.StartNew();
        // Every return and exception inside the try below reaches the finally that releases this
        // gate, including the superseded-request returns.
        await _gate.WaitAsync().ConfigureAwait(false);
        stGate.Stop();
        try
        {
            // proceedIf is evaluated only after waiting for the gate, so it sees the state as it
            // is after any earlier start has finished.
            if (proceedIf != null && !proceedIf())
            {
                return;
            }

            // _liveViewRequestSeq is a long, so it is read with Interlocked. If a newer request
            // has bumped the counter, this older request returns without touching the stream.
            if (requestSeq != 0 && Interlocked.Read(ref _liveViewRequestSeq) != requestSeq)
            {
                return;
            }
            // Cancelling the previous source ends the earlier frame task's token before a new task
            // is bound to a fresh token.
            ctsLiveview?.Cancel();
            ctsLiveview = new CancellationTokenSource();

            bool sdkOk = false;
            // Retry trace: attempt 1 fails after 300 ms, so the loop waits
            // LiveViewOutputOffRestartMs and tries attempts 2, 3 and 4. If attempt 4 also fails,
            // it logs the card state, notes a failed round and rethrows. A single attempt that
            // takes 2000 ms or more rethrows at once, without NoteLiveViewRoundFailed.
            int startAttempt = 1;
            while (startAttempt <= 4 && !sdkOk)
            {
                var stSdkStart = Stopwatch.StartNew();
                try
                {
                    // The device is copied into a local so the background lambda uses the instance
                    // seen at this moment.
                    var cam = thisCameraDevice;
                    await Task.Run(() => cam.StartLiveView()).ConfigureAwait(false);
                    stSdkStart.Stop();
                    sdkOk = true;
                    // A successful SDK start resets both the consecutive-failure count used by the
                    // outer catch and the dead-session count.
                    _liveViewStartFailures = 0;
                    _deadSessionRounds = 0; // LiveView çalıştı → oturum ölü değil
                    NoteCameraOk();
                    SetOp("live_view");
                }
                catch (Exception ex)
                {
                    stSdkStart.Stop();
                    if (startAttempt == 4)
                    {
                        LogCardStateOnLiveViewFailure(camName, ex);
                        NoteLiveViewRoundFailed(camName, ex);
                        throw;
                    }

                    if (stSdkStart.ElapsedMilliseconds >= 2000)
                    {
                        LogCardStateOnLiveViewFailure(camName, ex);
                        throw;
                    }

                    // A request superseded during a retry returns quietly, without a failure
                    // report, without touching the watchdog and without counting a failure.
                    if (requestSeq != 0 && Interlocked.Read(ref _liveViewRequestSeq) != requestSeq)
                    {
                        return;
                    }

                    await Task.Delay(LiveViewOutputOffRestartMs).ConfigureAwait(false);
                }

                startAttempt++;
            }

            // The warmup deadline written next is 11000 ms converted to Stopwatch ticks. For
            // example, with a Frequency of 10,000,000 that is 10,000 ticks per ms, so 110,000,000
            // ticks are added to the current timestamp.
            var ct = ctsLiveview.Token;
            // Nikon DF: canlı-ayna warmup belirsiz uzuyor (ölçülmüş 6–11 s,
            // Z6_3'te 0). O süre boyunca EVF-durumum görünmez; watchdog'un
            // dondu-mu-sandı restart'ı akışı timeout'a itmesin.
            Volatile.Write(ref _evfWarmupUntilTicks,
                Stopwatch.GetTimestamp() + (long)(11000d * (Stopwatch.Frequency / 1000.0)));
            // The frame task gets FPS and this start's token, so the Cancel call at the top of the
            // next start ends it.
            _liveViewThread = new Task(() => LiveViewThreadFunc(FPS, ct), ct);
            _liveViewThread.Start();
            _previewing = true;
            // A nonzero pause timestamp means preview was paused for a capture, so the one-shot
            // flag _clearCapturePauseOnFirstFrame is set to 1.
            if (Volatile.Read(ref _previewPausedForCaptureSinceTicks) != 0)
            {
                Volatile.Write(ref _clearCapturePauseOnFirstFrame, 1);
            }
            StartWatchdog();

            // Brightness recovery is fire-and-forget and uses CancellationToken.None. The start
            // returns without waiting for it, cancelling live view does not stop it, and its
            // exceptions are dropped.
            var brightness = _brightness;
            _ = Task.Run(async () =>
            {
                try
                {
                    await brightness.EnsureRecoveredAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // best effort
                }
            });
        }
        catch (Exception ex)
        {
            // Consecutive start failures are counted here and reset only by a successful SDK
            // start. Failures 1 to 5 keep the watchdog running so it can retry; the sixth and
            // later stop it.
            NoteCameraError("live_view_start", ex);
            _liveViewStartFailures++;
            ReportLiveViewFailure("start_failed", ex.GetType().Name + ": " + ex.Message);
            if (_liveViewStartFailures <= 5)
            {
                StartWatchdog();
            }
            else
            {
                StopWatchdog();
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// The code is formatted as uppercase hex without padding, so 255 becomes "0xFF". Telemetry is
    /// looked up on each call until a non-null service is found.
    /// </summary>
    private void ReportCaptureAfFallback(uint code)
    {
        try
        {
            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_af_fallback",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("error_code", $"0x{code:X}"));
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// Returns true only when the device is Canon, its last prepared capture was of ZeroAf kind,
    /// the capture was fired, and its ZeroAf status is not "ok". A non-Canon device or no prepared
    /// capture gives false.
    /// </summary>
    private bool PreparedCaptureFiredWithoutAf()
    {
        var used = (thisCameraDevice as EOSControl.Canon.CanonSDKBase)?.LastPreparedCaptureUsed;
        return used != null
            && used.Kind == EOSControl.Canon.CanonSDKBase.PreparedCaptureKind.ZeroAf
            && used.Fired == "fired"
            && used.ZeroAf != "ok";
    }

    /// <summary>
    /// Uses the same lazy telemetry lookup and hex formatting as the AF fallback report, tagged
    /// with media "photo".
    /// </summary>
    private void ReportCardFallback(uint code)
    {
        try
        {
            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_card_fallback",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("media", "photo"),
                ("code", $"0x{code:X}"));
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// Calling this repeatedly with the same device does nothing. On a device change it detaches
    /// from the old Canon instance first, so events are never delivered twice. A non-Canon device
    /// leaves _cardEventsCam null.
    /// </summary>
    private void HookCardEvents()
    {
        try
        {
            var canon = thisCameraDevice as EOSControl.Canon.CanonSDKBase;
            if (ReferenceEquals(canon, _cardEventsCam))
            {
                return;
            }
            if (_cardEventsCam != null)
            {
                _cardEventsCam.CardSavingRestored -= OnCardSavingRestored;
            }
            _cardEventsCam = canon;
            if (canon != null)
            {
                canon.CardSavingRestored += OnCardSavingRestored;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The field is cleared even if removing the handler throws, so a later HookCardEvents will
    /// subscribe again.
    /// </summary>
    private void UnhookCardEvents()
    {
        try
        {
            if (_cardEventsCam != null)
            {
                _cardEventsCam.CardSavingRestored -= OnCardSavingRestored;
            }
        }
        catch
        {
        }
        _cardEventsCam = null;
    }

    /// <summary>
    /// freeMb is clamped to int.MaxValue before the cast, so a very large value cannot wrap
    /// negative. A fromCode of 0 is sent as an empty string instead of "0x0".
    /// </summary>
    private void OnCardSavingRestored(string trigger, long freeMb, uint fromCode)
    {
        try
        {
            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_card_restored",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("trigger", trigger),
                ("free_mb", (int)Math.Min(freeMb, int.MaxValue)),
                ("from_code", fromCode != 0 ? $"0x{fromCode:X}" : ""));
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// Returns the type, code and site of a failure. A null error gives three empty strings, and an
    /// AggregateException is flattened with its first inner exception described.
    /// </summary>
    private static (string type, string code, string site) DescribeCaptureError(Exception? error)
    {
        if (error == null)
        {
            return ("", "", "");
        }

        try
        {
            var inner = error is AggregateException agg ? agg.Flatten().InnerException ?? error : error;
            // A DeviceException reports its own ErrorCode; anything else reports HResult as eight
            // hex digits, so -2146233088 becomes "0x80131500".
            string code = inner is DeviceException
                ? $"0x{((DeviceException)inner).ErrorCode:X}"
                : $"0x{inner.HResult:X8}";
            // A wrapped exception adds its inner type after a slash, as in
            // "IOException/SocketException".
            string type = inner.GetType().Name + (inner.InnerException != null
                ? "/" + inner.InnerException.GetType().Name
                : "");
            var site = inner.TargetSite;
            string where = site == null
                ? ""
                : site.DeclaringType?.Name + "." + site.Name;
            return (type, code, where);
        }
        catch
        {
            // If describing the error throws, only the outer type name is kept.
            return (error.GetType().Name, "", "");
        }
    }

    /// <summary>
    /// Fields that are missing go out as -1, or 0 for attempt counts, so a missing value can be
    /// told apart from a measured zero.
    /// </summary>
    private void ReportVideoResult(string result, string stage, Stopwatch sw, long startLagMs,
        bool disconnected, string resultCode = "", Exception? error = null)
    {
        try
        {
            var canon = thisCameraDevice as EOSControl.Canon.CanonSDKBase;
            var (errType, errCode, errSite) = DescribeCaptureError(error);
            DownloadInfo? download = _lastDownload;
            // _lastDownload is used only when it describes a video, so a photo download is never
            // attributed to a video result.
            download = download != null && download.Media == "video" ? download : null;
            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_video_result",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("media", "video"),
                ("result", result),
                ("stage", stage),
                ("record_start_lag_ms", (int)startLagMs),
                ("total_ms", (int)sw.ElapsedMilliseconds),
                ("disconnected", disconnected),
                ("result_code", resultCode),
                ("ae_mode_raw", canon?.LastAeModeRaw ?? -1),
                ("dial_position_raw", canon?.LastDialPositionRaw ?? -1),
                ("error_type", errType),
                ("error_code", errCode),
                ("error_site", errSite),
                ("block_reason", _lastVideoBlockLabel ?? ""),
                ("file_bytes", (double)(download?.Bytes ?? -1)),
                ("file_expected_bytes", (double)(download?.ExpectedBytes ?? -1)),
                ("download_ms", (int)(download?.Ms ?? -1)),
                ("download_attempts", download?.Attempts ?? 0),
                ("download_error", download?.ErrorCode ?? ""));
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// If Nikon init has not finished, no job is created and _nikonCountdownAf keeps whatever it
    /// held before.
    /// </summary>
    private void ScheduleNikonCountdownAf(EOSControl.Nikon.NikonBase nikon, TimeSpan untilShutter, CancellationToken ct)
    {
        if (!nikon.InitCompleted.IsCompleted)
        {
            return;
        }

        var job = new NikonCountdownAf
        {
            CreatedUtc = DateTime.UtcNow,
            UntilShutter = untilShutter
        };
        job.Task = Task.Run(async () =>
        {
            try
            {
                // AF starts 1500 ms before the shutter. With untilShutter at 5000 ms it waits 3500
                // ms; with 1500 ms or less it starts at once. A cancelled delay lands in the
                // OperationCanceledException catch.
                var beforeShutter = untilShutter - TimeSpan.FromMilliseconds(1500);
                if (beforeShutter > TimeSpan.Zero)
                {
                    await Task.Delay(beforeShutter, ct).ConfigureAwait(false);
                }

                // Cleanup canceled the timer / disconnected the camera —
                // don't talk to a dead session.
                if (ct.IsCancellationRequested || !nikon.IsConnected)
                {
                    return ("canceled", 0L);
                }

                // Only results starting with "rejected_" are recorded, with the prefix stripped,
                // so "rejected_X" is recorded as "X".
                var resultNc = nikon.AutoFocusAndWait(4000, out var waitedMsNc); // bounded: never surprise the shooter
                if (resultNc.StartsWith("rejected_", StringComparison.Ordinal))
                {
                    // The camera rejected the AF request; carry the reason
                    // onto the card (normal outcomes still don't).
                    NoteCameraError("countdown_af", null, resultNc.Substring("rejected_".Length));
                }

                return (resultNc, waitedMsNc);
            }
            catch (OperationCanceledException)
            {
                return ("canceled", 0L);
            }
            catch (Exception e)
            {
                // Every exception becomes an outcome string, so the job's task always completes
                // with a tuple and never faults.
                return ("error_" + e.GetType().Name, 0L);
            }
        });
        // The volatile write publishes the finished job object to a reader on another thread.
        Volatile.Write(ref _nikonCountdownAf, job);
    }

    /// <summary>Designed take/abandon; a stale job is never awaited (the
    /// old inline AF phase's 5 s bound, carried over).</summary>
    private static async Task<(string outcome, long waitedMs)?> TakeNikonCountdownAfAsync(
        NikonCountdownAf? job, CancellationToken ct)
    {
        // Trace: with UntilShutter at 3 s, a job taken 14 s after it was created is past 3 s + 10
        // s, so it returns null and is not awaited.
        if (job == null)
        {
            return null;
        }

        if (DateTime.UtcNow - job.CreatedUtc > job.UntilShutter + TimeSpan.FromSeconds(10))
        {
            return null; // Job looks stale; abandon it on the shooter's own clock.
        }

        // The wait is capped at 5000 ms. If ct is cancelled, the delay task completes first, and
        // WhenAny returns it without throwing, so that case also yields "countdown_wait_timeout"
        // with -1.
        var done = await Task.WhenAny(job.Task, Task.Delay(5000, ct)).ConfigureAwait(false);
        if (done != job.Task)
        {
            return ("countdown_wait_timeout", -1);
        }

        var (outcome, waitedMs) = await job.Task.ConfigureAwait(false);
        // A "canceled" outcome maps to null, the same as having no job at all.
        return outcome == "canceled" ? null : ((string, long)?)(outcome, waitedMs);
    }

    /// <summary>
    /// Sends a single camera_capture_result event. Download fields are filled only when the last
    /// download was a photo, and halfway_rc is sent only after at least one halfway attempt.
    /// </summary>
    private void ReportCaptureResult(string result, Stopwatch sw, long shutterMs, bool afFallback,
        CapturePrepClaim? prepClaim, Exception? error = null)
    {
        try
        {
            var canon = thisCameraDevice as EOSControl.Canon.CanonSDKBase;
            var (errType, errCode, errSite) = DescribeCaptureError(error);
            var usedPrep = canon?.LastPreparedCaptureUsed;
            var prep = prepClaim?.Prep;
            var prepResult = prep?.Result;
            var lastSeq = canon?.LastShutterSequence;
            var downloadInfo = _lastDownload;
            downloadInfo = downloadInfo != null && downloadInfo.Media == "photo"
                ? downloadInfo
                : null;
            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_capture_result",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("result", result),
                ("af_mode", ReadCaptureAfMode()),
                ("ae_mode", ReadCaptureAeMode()),
                ("ae_mode_raw", canon?.LastCaptureAeMode ?? -1),
                ("dial_position_raw", canon?.LastCaptureDialPosition ?? -1),
                ("shutter_ms", (int)shutterMs),
                ("total_ms", (int)sw.ElapsedMilliseconds),
                ("af_fallback", afFallback),
                ("nikon_af", _lastNikonAf),
                ("nikon_af_ms", (int)_lastNikonAfMs),
                ("nikon_af_countdown", _lastNikonAfInCountdown),
                ("outside_lv", canon?.LastOutsideLiveViewCapture != null),
                ("prepared", usedPrep is { Fired: "fired" } ? usedPrep.KindName : "none"),
                ("prep_skip", prep == null
                    ? NoPrepReason()
                    : usedPrep is { Fired: not "fired" } ? usedPrep.Fired
                    : usedPrep == null && prepClaim!.Note.Length > 0 ? prepClaim.Note
                    : prep.SkipReason),
                ("prep_lead_ms", prep?.LeadMs ?? -1),
                ("preview_af", prep?.PreviewAf ?? ""),
                ("preview_af_hold_ms", prep?.PreviewAfHoldMs ?? -1),
                ("prep_work_ms", prep?.WorkMs ?? -1),
                ("prep_wait_ms", prepClaim?.WaitMs ?? -1),
                ("countdown_ms", prep?.CountdownMs ?? -1),
                ("shutter_lead_ms", PhotoShutterLeadMs), // calibrated invariant, not a measurement
                ("since_countdown_ms", prepClaim?.SinceCountdownStartMs ?? -1),
                ("halfway_ms", prepResult?.HalfwayMs ?? -1),
                ("halfway_tries", prepResult?.HalfwayAttempts ?? 0),
                ("halfway_rc", prepResult != null && prepResult.HalfwayAttempts != 0 ? $"0x{prepResult.HalfwayRc:X}" : ""),
                ("af_lead_ms", usedPrep?.AfLeadMs ?? -1),
                ("fire_ms", usedPrep?.FireMs ?? -1),
                ("zero_af", usedPrep?.ZeroAf ?? ""),
                ("zero_af_ms", usedPrep?.ZeroAfMs ?? -1),
                ("evf_wait_ms", usedPrep?.EvfWaitMs ?? -1),
                ("seq_mode", lastSeq?.Mode ?? ""),
                ("seq_half_ms", lastSeq?.HalfwayMs ?? -1),
                ("seq_full_ms", lastSeq?.CompletelyMs ?? -1),
                ("save_to", canon?.StillsSaveTo ?? ""),
                ("file_bytes", (double)(downloadInfo?.Bytes ?? -1)),
                ("file_expected_bytes", (double)(downloadInfo?.ExpectedBytes ?? -1)),
                ("download_ms", (int)(downloadInfo?.Ms ?? -1)),
                ("download_attempts", downloadInfo?.Attempts ?? 0),
                ("download_error", downloadInfo?.ErrorCode ?? ""),
                ("busy_retries", _captureBusyRetries),
                ("reannounce", _lastReannounce),
                ("reannounce_wait_ms", (int)_lastReannounceWaitMs),
                ("error_type", errType),
                ("error_code", errCode),
                ("error_site", errSite));
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// Canon raw AE codes are mapped to labels and any unlisted value becomes "raw_N", so 7 gives
    /// "raw_7". A null code gives "". Non-Canon devices use their Mode value, and any exception
    /// also gives "".
    /// </summary>
    private string ReadCaptureAeMode()
    {
        try
        {
            return thisCameraDevice is EOSControl.Canon.CanonSDKBase canon
                ? canon.LastCaptureAeMode switch
                {
                    0 => "P",
                    1 => "Tv",
                    2 => "Av",
                    3 => "M",
                    4 => "Bulb",
                    5 => "A-DEP",
                    6 => "DEP",
                    9 => "Auto",
                    19 => "Creative Auto",
                    { } mixed => $"raw_{mixed}",
                    null => ""
                }
                : thisCameraDevice?.Mode?.Value ?? "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Uses the same mapping scheme as ReadCaptureAeMode for the Canon AF mode, and falls back to
    /// FocusMode on other devices.
    /// </summary>
    private string ReadCaptureAfMode()
    {
        try
        {
            return thisCameraDevice is EOSControl.Canon.CanonSDKBase canon
                ? canon.LastCaptureAfMode switch
                {
                    0 => "one_shot",
                    1 => "ai_servo",
                    2 => "ai_focus",
                    3 => "manual",
                    { } mixed => $"raw_{mixed}",
                    null => ""
                }
                : thisCameraDevice?.FocusMode?.Value ?? "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>EVF AF sonucu: odaklanan sonuçlar en fazla 20 kez raporlanır;
    /// başarısız AF her zaman raporlanır.</summary>
    private void ReportEvfAfOutcome()
    {
        try
        {
            var outcome = (thisCameraDevice as EOSControl.Canon.CanonSDKBase)?.LastEvfAfOutcome;
            if (outcome == null)
            {
                return;
            }

            // The counter goes up only for focused outcomes, so failed AF results never use up the
            // cap and are always sent.
            if (outcome.Focused)
            {
                if (_evfAfFocusedReports >= EvfAfTelemetryMaxPerStage)
                {
                    return;
                }
                _evfAfFocusedReports++;
            }

            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_evf_af",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("focused", outcome.Focused),
                ("af_ms", outcome.ElapsedMs),
                ("reads", outcome.Reads),
                ("first_fail", outcome.FirstFail),
                ("just_focus", outcome.JustFocusValues),
                ("max_wait_ms", outcome.MaxWaitMs),
                ("prepared", outcome.Prepared),
                ("waited_ms", outcome.WaitedAtShutterMs));
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>Canlı görüntü dışında yapılan çekimin telemetrisi; Result ve
    /// ExitMs ayrı alanlarda.</summary>
    private void ReportOutsideLiveViewCapture(int captureAttempt)
    {
        try
        {
            var outcome = (thisCameraDevice as EOSControl.Canon.CanonSDKBase)?.LastOutsideLiveViewCapture;
            if (outcome == null)
            {
                return;
            }

            // The limit of 50 is checked only after a non-null outcome, so calls with no outcome
            // never use up the budget.
            if (_outsideLiveViewReports >= 50)
            {
                return;
            }
            _outsideLiveViewReports++;

            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_capture_outside_lv",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("lv_exit", outcome.Result),
                ("exit_ms", outcome.ExitMs),
                ("exit_tries", outcome.Attempts),
                ("exit_error", outcome.Error),
                ("capture_attempt", captureAttempt));
        }
        catch
        {
            // best effort
        }
    }

    private void ReportLiveViewFailure(string stage, string detail)
    {
        try
        {
            // The counter goes up before the send, so report_no runs from 1 to 3 and later
            // failures are dropped.
            if (_liveViewFailureReports >= 3)
            {
                return;
            }
            _liveViewFailureReports++;

            _telemetry ??= ServiceHelper.GetService<IAppTelemetry>();
            // DF only: what the body itself says about LV readiness (Z6_3 emits none).
            var nikon = thisCameraDevice as EOSControl.Nikon.NikonBase;
            string blockReason = nikon?.LastLiveViewProhibition ?? "";
            // Non-Nikon devices give "", an unknown prohibition gives "unreadable", and a known
            // one gives its raw value cast to uint and shown in hex.
            string blockRaw = nikon == null
                ? ""
                : !nikon.LastLiveViewProhibitionKnown
                    ? "unreadable"
                    : "0x" + ((uint)nikon.LastLiveViewProhibitionRaw).ToString("X");

            // Battery correlation: LV timeouts may be low-battery related.
            object battery = BatteryLevel;
            _telemetry?.Log("camera_live_view_failed",
                ("stage", stage),
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("detail", detail),
                ("report_no", _liveViewFailureReports),
                ("warmup_budget_ms", EvfWarmupBudgetMs),
                ("block_reason", blockReason),
                ("block_raw", blockRaw),
                ("battery_level", battery),
                ("power_source", PowerSourceTag));
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// In all three paths _lastPreviewTicks is set to now before returning or restarting, so the
    /// time the watchdog checks is counted from this moment and not from the last real frame.
    /// </summary>
    protected override async Task OnWatchdogTriggeredAsync()
    {
        // EVF açılış fazı: warmup süresince kare gelmemesi donma sayılmaz.
        long warmupUntil = Volatile.Read(ref _evfWarmupUntilTicks);
        if (warmupUntil != 0 && Stopwatch.GetTimestamp() < warmupUntil)
        {
            Volatile.Write(ref _lastPreviewTicks, Stopwatch.GetTimestamp());
            return;
        }
        // Camera-triggered video bekleniyor: askıda duran canlı görüntüyü
        // düşürmeyelim.
        if (_cameraTriggeredVideoInFlight)
        {
            Volatile.Write(ref _lastPreviewTicks, Stopwatch.GetTimestamp());
            return;
        }
        Volatile.Write(ref _lastPreviewTicks, Stopwatch.GetTimestamp());
        await RestartLiveViewOutput();
    }

    /// <summary>
    /// A watchdog restart is a full StartLiveViewAsync call, awaited by OnWatchdogTriggeredAsync.
    /// </summary>
    private async Task RestartLiveViewOutput()
    {
        await StartLiveViewAsync();
    }
}
