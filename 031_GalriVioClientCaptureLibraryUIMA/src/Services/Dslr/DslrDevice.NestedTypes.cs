/*
 * Supports the partial DslrDevice with capture-side helpers. It sends capped telemetry when a
 * capture preparation is released, and it forwards brightness, countdown and completion
 * notifications to the _brightness component. It also wraps the live-view start and restart calls
 * and hooks property-change handlers without doubling them. The nested types carry state for a
 * capture preparation timed against a Stopwatch deadline, for waits on camera-triggered video
 * files, for downloads and for Nikon countdown autofocus. The Windows brightness accessor reads
 * and writes device properties by key.
 */
using System.Diagnostics;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using EOSControl.Canon;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using BaseCameraDevice;
using BaseCameraDevice.Classes;
using CameraDeviceManager;
using CommunityToolkit.Maui.Core.Extensions;
using EOSControl.Canon.Constants.Objects;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;

public partial class DslrDevice : CaptureDeviceBase, IDslrAdvancedSettings
{
    // -- Hazırlık telemetrisi ------------------------------------------------

    private void ReportCapturePrepReleased(CapturePrep prep, string reason, uint rc, bool lvRestored)
    {
        try
        {
            // The per-instance counter is checked before it is incremented, so at most 50 release
            // events are logged over the device's lifetime.
            if (_prepReleasedReports >= 50) return;

            _prepReleasedReports++;
            // The telemetry service is resolved lazily. If it is unavailable, the field stays
            // null, logging is skipped, and resolution is tried again on the next call.
            _telemetry ??= GalriVio.Client.CommonLibrary.Helpers.ServiceHelper.GetService<IAppTelemetry>();
            _telemetry?.Log("camera_capture_prepare_released",
                ("camera_model", thisCameraDevice?.DeviceName ?? ""),
                ("reason", reason),
                ("prepared", prep.Result?.KindName ?? "none"),
                ("prep_skip", prep.SkipReason),
                ("release_rc", $"0x{rc:X}"),
                ("lv_restored", lvRestored),
                ("countdown_ms", prep.CountdownMs),
                ("ms_after_due", -prep.MsUntilDue()));
        }
        catch
        {
            /* esas yol yanında sessiz */
        }
    }

    protected override void OnBrightnessChanged()
    {
        _brightness.OnBrightnessChanged(PreviewBrightness);
    }

    public override Task NotifyCaptureCountdownStartedAsync(TimeSpan countdown, CancellationToken ct = default)
        => _brightness.OnCountdownStartedAsync(countdown, ct);

    public override Task NotifyCaptureCompletedAsync(CancellationToken ct = default)
        => _brightness.OnCaptureCompletedAsync(ct);

    private async Task StartMirrorlessLiveViewAfterCountdownAsync()
    {
        try
        {
            // A failure to start live view after the countdown is swallowed and never reaches the
            // caller.
            await StartLiveViewAsync().ConfigureAwait(false);
        }
        catch (Exception)
        {
        }
    }

    private async Task RunLiveViewRestartAsync()
    {
        await RestartLiveView();
    }

    private void OnShutterReleaseTaskDone(Task task)
    {
        // The task's outcome is not inspected, so ShutterReleased is raised whether the release
        // completed, faulted or was cancelled.
        base.RaiseShutterReleased();
    }

    private void HookPropertyChanged(PropertyValue<long> pv)
    {
        if (pv is null)
        {
            return;
        }
        // Removing the handler before adding it leaves exactly one subscription, even when the
        // same property is hooked repeatedly.
        pv.PropertyChanged -= OnPvPropertyChanged;
        pv.PropertyChanged += OnPvPropertyChanged;
    }

    private sealed class CapturePrep
    {
        public readonly int Gen;
        public readonly int CountdownMs;
        public readonly long CreatedTicks;
        public long DueTicks;
        public int State;
        public int StartMsBeforeDue = int.MinValue;
        public bool Mirrorless;
        public bool? LensManualFocus;
        public int LeadMs;
        public bool LiveViewStoppedByPrep;
        public long LiveViewSeqAtStop;
        public readonly CancellationTokenSource Cts = new();
        /// <summary>
        /// Continuations run asynchronously, so the thread that completes Done does not run the
        /// awaiting code inline.
        /// </summary>
        public readonly TaskCompletionSource Done = new(
            TaskCreationOptions.RunContinuationsAsynchronously);
        public CanonSDKBase.CapturePreparation? Result;
        public string SkipReason = "";
        public int WorkMs = -1;
        public string PreviewAf = "";
        public int PreviewAfHoldMs = -1;

        public CapturePrep(int gen, TimeSpan untilShutter)
        {
            Gen = gen;
            // A negative countdown is clamped to 0. The due time converts milliseconds to ticks,
            // so 3000 ms at 10,000,000 ticks per second gives DueTicks = CreatedTicks +
            // 30,000,000.
            CountdownMs = (int)Math.Max(0, untilShutter.TotalMilliseconds);
            CreatedTicks = Stopwatch.GetTimestamp();
            DueTicks = CreatedTicks + (long)(CountdownMs * (Stopwatch.Frequency / 1000.0));
        }

        public int MsUntilDue()
        {
            // DueTicks is the only mutable timing field, so it is read with Volatile.Read to see
            // the latest written value.
            var ticksLeft = Volatile.Read(ref DueTicks) - Stopwatch.GetTimestamp();
            // The result turns negative once the due time has passed, and the integer division
            // truncates toward zero.
            return (int)(ticksLeft * 1000 / Stopwatch.Frequency);
        }

        public int MsSinceCreated() => (int)((Stopwatch.GetTimestamp() - CreatedTicks) * 1000 / Stopwatch.Frequency);
    }

    private sealed class CameraTriggeredVideoWait(CameraTriggeredVideoSession session)
    {
        public CameraTriggeredVideoSession Session { get; } = session;
        public TaskCompletionSource<string?> File { get; } = new(
            TaskCreationOptions.RunContinuationsAsynchronously);
    }

    private sealed record DownloadInfo(
        string Media, long Bytes, long ExpectedBytes, int Attempts,
        string ErrorCode, long Ms);

    private sealed class NikonCountdownAf
    {
        public DateTime CreatedUtc;
        public TimeSpan UntilShutter;
        public Task<(string Focus, long Ms)>? Task;
    }

    private sealed record PrepReleaseNote(string Reason, long Ticks);

    private sealed class CapturePrepClaim
    {
        public CapturePrep Prep = null!;
        public int WaitMs = -1;
        public int SinceCountdownStartMs = -1;
        public string Note = "";
    }

    private sealed class WindowsBrightnessAccessor(DslrDevice device) : IDslrPropertyAccessor
    {
        public bool PrefersEcInManualMode => true;

        public bool IsShutterSpeedHigherIdxBrighter => false;

        public Task WaitUntilReadyAsync(CancellationToken ct) => device.WaitForNikonInitAsync("parlaklık");

        public DslrPropertySnapshot GetSnapshot(string key)
        {
            var pv = device.ResolveProperty(key);
            if (pv is null) return DslrPropertySnapshot.Empty;
            // A null value list becomes an empty list; otherwise the values are copied into a new
            // list.
            var values = pv.Values is null
                ? new List<string>()
                : [.. pv.Values];
            return new DslrPropertySnapshot(pv.Value, values, pv.IsEnabled);
        }

        public async Task<bool> SetPropertyAsync(string key, string value, CancellationToken ct)
        {
            var pv = device.ResolveProperty(key);
            if (pv is null) return false;
            // If the property already holds the requested value, the method reports success
            // without writing to the camera.
            if (string.Equals(pv.Value, value, StringComparison.Ordinal)) return true;
            try
            {
                // The blocking write and its wait of up to 5000 ms run on the thread pool. The
                // token only prevents the work from starting and does not interrupt it once it
                // runs.
                await Task.Run(() =>
                {
                    pv.Value = value;
                    pv.WaitForCompletion(5000);
                }, ct).ConfigureAwait(false);
                // Success is judged by re-reading the property after the wait, so a value the
                // camera did not accept returns false.
                return string.Equals(pv.Value, value, StringComparison.Ordinal);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown to the caller, while every other exception is reported
                // as false.
                throw;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
