/*
 * Pushes staged setting values to a connected camera and reports which keys failed, marks preview
 * autofocus as disabled on Canon bodies, and shuts the device down. Applying wraps its writes in
 * an optional Canon property batch, reads each value back to check it, and then passes results to
 * the brightness tracker. Closing first disposes the poll timer and drops event hooks and capture
 * prep. Then, while holding _gate, it stops recording, the watchdog and the live view loop before
 * resetting state flags.
 */
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using BaseCameraDevice;
using BaseCameraDevice.Classes;
using EOSControl.Canon;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;

public partial class DslrDevice : CaptureDeviceBase, IDslrAdvancedSettings
{
    /// <summary>
    /// Writes each staged value to the camera and collects the keys that could
    /// not be resolved, were rejected, or did not read back as requested.
    /// </summary>
    private async Task<DslrApplyResult> ApplyStagedValuesAsync(
        IReadOnlyDictionary<string, string> stagedValues,
        bool skipLiveViewPause,
        CancellationToken ct)
    {
        // With no device attached, it returns an error result and writes nothing.
        if (thisCameraDevice == null) return new DslrApplyResult { ErrorMessage = "DSLR not connected" };

        var canon = thisCameraDevice as CanonSDKBase;
        if (!skipLiveViewPause)
        {
            // Begin is paired with EndPropertyBatch in the finally block, so the batch closes even
            // on a throw or cancellation; errors from either call are swallowed.
            try { canon?.BeginPropertyBatch(); } catch { }
        }

        var failed = new List<string>();
        try
        {
            foreach (var kvp in stagedValues)
            {
                ct.ThrowIfCancellationRequested();
                // A key that resolves to no property counts as failed; values already equal by
                // ordinal comparison are skipped without a write.
                var pv = ResolveProperty(kvp.Key);
                if (pv == null)
                {
                    failed.Add(kvp.Key);
                    continue;
                }
                if (string.Equals(pv.Value, kvp.Value, StringComparison.Ordinal)) continue;

                try
                {
                    // After the write, which runs on a pool thread, a read-back records values the
                    // camera refused or changed without throwing.
                    await Task.Run(() => { pv.Value = kvp.Value; }, ct).ConfigureAwait(false);
                    if (!string.Equals(pv.Value, kvp.Value, StringComparison.Ordinal))
                        failed.Add(kvp.Key);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation propagates instead of being logged as a failed key.
                    throw;
                }
                catch (Exception)
                {
                    failed.Add(kvp.Key);
                }
            }
        }
        finally
        {
            if (!skipLiveViewPause)
            {
                try { canon?.EndPropertyBatch(); } catch { }
            }
        }

        // Brightness values are updated only on the batched path.
        if (!skipLiveViewPause)
            _brightness.UpdateOperatorCaptureValues(stagedValues, failed);

        return new DslrApplyResult { Failed = failed };
    }

    /// <summary>
    /// Live-view autofocus pulse before a shot; currently disabled for Canon bodies.
    /// </summary>
    private Task RunPreviewAfPulseAsync(CapturePrep prep)
    {
        var canon = thisCameraDevice as CanonSDKBase;
        if (canon == null) return Task.CompletedTask;
        // Non-Canon devices leave prep unchanged; Canon only records "disabled" and runs no focus.
        prep.PreviewAf = "disabled";
        return Task.CompletedTask;
    }

    #region Constructors, Destructors, and Dispose Methods

    private async ValueTask CloseInternalAsync()
    {
        if (_settingsPollTimer != null)
        {
            try { _settingsPollTimer.Dispose(); } catch { }
            _settingsPollTimer = null;
        }
        if (thisCameraDevice != null)
            thisCameraDevice.PhotoCaptured -= ThisCameraDevice_PhotoCaptured;
        _photoCapturedSubscribed = false;
        UnhookCardEvents();

        await ReleasePrepForLiveViewChangeAsync("dispose").ConfigureAwait(false);

        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_recording && thisCameraDevice != null)
            {
                // The finally block clears _recording even if StopRecordVideo throws.
                try { StopRecordVideo(); } finally { _recording = false; }
            }
            StopWatchdog();
            if (_liveViewThread != null)
            {
                // Clearing the flag and cancelling the token signal the loop; the thread reference
                // is dropped without a join.
                _liveviewrunning = false;
                ctsLiveview?.Cancel();
                _liveViewThread = null;
            }
            await Task.Delay(PreviewAfGapMs).ConfigureAwait(false);

           // StopLiveView gets up to three attempts, 500 ms apart; failing attempts 1 and 2 add
           // 1000 ms, and a third failure is ignored.
           for (int retry = 1; retry <= 3; retry++)
           {
               try
               {
                   if (thisCameraDevice != null) thisCameraDevice.StopLiveView();
                   break;
               }
               catch (Exception)
               {
                   if (retry >= 3) break;
                   await Task.Delay(500).ConfigureAwait(false);
               }
           }
            // Flags are reset whether or not live view stopped cleanly.
            _initialized = false;
            _previewing = false;
        }
        finally { _gate.Release(); }
        GC.SuppressFinalize(this);
    }
    #endregion
}
