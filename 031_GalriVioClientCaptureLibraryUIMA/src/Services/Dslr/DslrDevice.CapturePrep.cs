using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary;
using EOSControl.Canon;
using EOSControl.Nikon;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr
{
    public partial class DslrDevice : CaptureDeviceBase, IDslrAdvancedSettings
    {
#if false // repeats CapturePrep and PrepReleaseNote of DslrDevice.NestedTypes.cs, whose copies are kept
        /// <summary>
        /// Capture hazırlık bloğu: countdown penceresinde kameranın şuttere hazırlanması. Tek prep canlı kalır;
        /// yeni prep/iptal öncekini serbest bırakır. Zaman aşımı (countdown süresi + marj) sonrasında otomatik serbest bırakılır.
        /// <para/>
        /// <see cref="StartMsBeforeDue"/> = hazırlık başladığında şuttere kalan ms.
        /// </summary>
        private sealed class CapturePrep
        {
            public int Gen;
            public long DueTicks;
            public int CountdownMs;
            public int State; // 0 bekliyor, 1 başladı, 2 bitti, 3 iptal
            public int LeadMs;
            public int StartMsBeforeDue;
            public int WorkMs;
            public long CreatedTicks;
            public TaskCompletionSource Done = new(TaskCreationOptions.RunContinuationsAsynchronously);
            public Client.DslrSdkInterop.DslrCapturePrepResult Result;
            public string SkipReason = "";
            public bool Mirrorless;
            public bool? LensManualFocus;
            public CancellationTokenSource Cts = new();
            public bool LiveViewStoppedByPrep;
            public long LiveViewSeqAtStop;

            public CapturePrep(int gen, TimeSpan untilShutter)
            {
                Gen = gen;
                CreatedTicks = Environment.TickCount64;
                // A negative time until the shutter is clamped to 0, so the prep is due at once.
                CountdownMs = Math.Max(0, (int)untilShutter.TotalMilliseconds);
                // Converts milliseconds to Stopwatch ticks. For example, 3000 ms at a frequency of
                // 10,000,000 is 30,000,000 ticks. The product is a long, so it does not overflow.
                DueTicks = Stopwatch.GetTimestamp() + CountdownMs * Stopwatch.Frequency / 1000L;
            }

            /// <summary>
            /// Goes negative once the due time has passed.
            /// </summary>
            public int MsUntilDue() => (int)((Volatile.Read(ref DueTicks) - Stopwatch.GetTimestamp()) * 1000L / Stopwatch.Frequency);
            public int MsSinceCreated() => (int)(Environment.TickCount64 - CreatedTicks);
        }

        /// <summary>
        /// Son countdown PREP'ini serbest bırakan neden (<see cref="NoPrepReason"/> tarafından raporlanır).
        /// </summary>
        private sealed class PrepReleaseNote
        {
            public string Reason;
            public long Ticks;
            public PrepReleaseNote(string reason, long ticks) { Reason = reason; Ticks = ticks; }
        }

#endif
        public int? BatteryLevel
        {
            get
            {
                int level = thisCameraDevice?.Battery ?? 0;
                // A reading of zero or below has no level to show.
                if (level <= 0)
                {
                    return null;
                }
                return level;
            }
        }

        public CameraPowerSource PowerSource
        {
            get
            {
                if (thisCameraDevice is not CanonSDKBase)
                {
                    return CameraPowerSource.Unknown;
                }
                int level = thisCameraDevice.Battery;
                // On Canon a negative battery reading means the AC adapter, and 0 means unknown.
                if (level < 0)
                {
                    return CameraPowerSource.AcAdapter;
                }
                if (level <= 0)
                {
                    return CameraPowerSource.Unknown;
                }
                return CameraPowerSource.Battery;
            }
        }

        public IReadOnlyList<DslrSettingDescriptor> AdvancedProperties
        {
            get
            {
                if (thisCameraDevice?.AdvancedProperties == null)
                {
                    return Array.Empty<DslrSettingDescriptor>();
                }
                var list = new List<DslrSettingDescriptor>();
                foreach (BaseCameraDevice.Classes.PropertyValue<long> pv in thisCameraDevice.AdvancedProperties)
                {
                    if (pv != null && !string.IsNullOrEmpty(pv.Name))
                    {
                        // Advanced settings use their name as both key and localization key. Null
                        // or unnamed entries are skipped.
                        var descriptor = BuildDescriptor(pv.Name, pv.Name, pv);
                        if (descriptor != null)
                        {
                            list.Add(descriptor);
                        }
                    }
                }
                return list;
            }
        }

        public bool HasAnyCapability
        {
            get
            {
                // A Nikon body reports no capability until its init finishes, and settings
                // subscriptions are not touched before then.
                if (thisCameraDevice is NikonBase nikon && !nikon.InitCompleted.IsCompleted)
                {
                    return false;
                }
                EnsureSettingsSubscriptions();
                return _HasAnyCapabilityCheck();
            }
        }

        public bool RequiresLiveViewPauseForRefresh => thisCameraDevice is NikonBase;

        private bool _HasAnyCapabilityCheck()
        {
            return Iso != null || ShutterSpeed != null || Aperture != null || WhiteBalance != null
                || ExposureCompensation != null || FocusMode != null || ImageQuality != null
                || MeteringMode != null || Mode != null || AdvancedProperties.Count > 0;
        }

        private DslrSettingDescriptor BuildDescriptor(string key, string l10nKey, BaseCameraDevice.Classes.PropertyValue<long> pv)
        {
            if (pv == null)
            {
                return null;
            }
            List<string> values = pv.Values?.ToList() ?? new List<string>();
            string current = pv.Value ?? string.Empty;
            // In preview mode the operator's capture value is shown instead of the camera's
            // current value.
            if (_brightness?.IsInPreviewMode ?? false)
            {
                string operatorValue = _brightness.GetOperatorCaptureValue(key);
                if (!string.IsNullOrEmpty(operatorValue))
                {
                    current = operatorValue;
                }
            }
            // A setting with no choices and no current value is left out.
            if (values.Count == 0 && string.IsNullOrEmpty(current))
            {
                return null;
            }
            return new DslrSettingDescriptor(key, l10nKey, values, current, !pv.IsEnabled);
        }

        public async Task RefreshAsync(CancellationToken ct = default)
        {
            if (thisCameraDevice is not NikonBase nikon)
            {
                return;
            }

            bool wasLive = _liveviewrunning;
            try
            {
                if (wasLive)
                {
                    // MTP live view traffic is suspended and the camera gets 200 ms to settle
                    // before live view is stopped. A failed stop is ignored.
                    _suspendLiveViewMtp = true;
                    await Task.Delay(200, ct).ConfigureAwait(false);
                    try
                    {
                        await Task.Run(() => ((BaseCameraDevice.BaseCameraDevice)nikon).StopLiveView(), ct).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                    await Task.Delay(500, ct).ConfigureAwait(false);
                }
                await Task.Run(() => nikon.ForcePollKeyProperties(), ct).ConfigureAwait(false);
            }
            finally
            {
                // This block does not use ct, so live view is restarted even when the refresh is
                // cancelled. It tries 4 times, 1 s apart.
                if (wasLive)
                {
                    await Task.Delay(500).ConfigureAwait(false);
                    bool started = false;
                    Exception lastStartEx = null;
                    for (int attempt = 1; attempt <= 4 && !started; attempt++)
                    {
                        try
                        {
                            await Task.Run(() => ((BaseCameraDevice.BaseCameraDevice)nikon).StartLiveView()).ConfigureAwait(false);
                            started = true;
                        }
                        catch (Exception ex)
                        {
                            lastStartEx = ex;
                            if (attempt < 4)
                            {
                                await Task.Delay(1000).ConfigureAwait(false);
                            }
                        }
                    }
                    // MTP live view is resumed only after the restart attempts have finished.
                    _suspendLiveViewMtp = false;
                    if (!started)
                    {
                        ReportLiveViewFailure("refresh_restart_failed", lastStartEx == null ? "" : lastStartEx.GetType().Name + ": " + lastStartEx.Message);
                    }
                }
                else
                {
                    _suspendLiveViewMtp = false;
                }
            }
        }

        private BaseCameraDevice.Classes.PropertyValue<long> ResolveProperty(string key)
        {
            switch (key)
            {
                case "Iso":
                    return thisCameraDevice?.IsoNumber;
                case "ShutterSpeed":
                    return thisCameraDevice?.ShutterSpeed;
                case "Aperture":
                    return thisCameraDevice?.FNumber;
                case "WhiteBalance":
                    return thisCameraDevice?.WhiteBalance;
                case "ExposureCompensation":
                    return thisCameraDevice?.ExposureCompensation;
                case "FocusMode":
                    return thisCameraDevice?.FocusMode;
                case "ImageQuality":
                    return thisCameraDevice?.CompressionSetting;
                case "MeteringMode":
                    return thisCameraDevice?.ExposureMeteringMode;
                case "Mode":
                    return thisCameraDevice?.Mode;
                default:
                    // Any other key is looked up by name among the advanced properties, and the
                    // first match wins.
                    return thisCameraDevice?.AdvancedProperties?.FirstOrDefault(p => p?.Name == key);
            }
        }

        private bool IsPreviewPausedForCapture()
        {
            long since = Volatile.Read(ref _previewPausedForCaptureSinceTicks);
            if (since == 0L)
            {
                return false;
            }
            // The pause counts only for 15 s after it was marked. A value of 0 means not paused.
            return (Stopwatch.GetTimestamp() - since) * 1000L / Stopwatch.Frequency < 15000L;
        }

        private void MarkPreviewPausedForCapture()
        {
            Volatile.Write(ref _previewPausedForCaptureSinceTicks, Stopwatch.GetTimestamp());
            base.PublishPreviewPausedForCapture();
        }

        private void ClearPreviewPausedForCapture()
        {
            long warmupUntil = Volatile.Read(ref _evfWarmupUntilTicks);
            if (warmupUntil != 0L && Stopwatch.GetTimestamp() < warmupUntil)
            {
                // During EVF warmup the clear is deferred to the first frame by setting this flag,
                // and the pause stays in force.
                Volatile.Write(ref _clearCapturePauseOnFirstFrame, 1);
                return;
            }
            Volatile.Write(ref _previewPausedForCaptureSinceTicks, 0L);
        }

        private static bool TryReadPlainJpegSize(byte[] data, int offset, int length, out int width, out int height)
        {
            width = height = 0;
            int end = offset + length;
            if (length < 4 || data[offset] != 0xFF || data[offset + 1] != 0xD8)
            {
                return false;
            }
            int pos = offset + 2;
            // Walks the JPEG markers after SOI. 0xFF fill bytes advance by one, and TEM and RST0–7
            // have no length field.
            while (pos + 4 <= end)
            {
                if (data[pos] != 0xFF)
                {
                    return false;
                }
                byte marker = data[pos + 1];
                if (marker == 0xFF)
                {
                    pos++;
                }
                else if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    pos += 2;
                }
                else
                {
                    // EOI or SOS before a frame header means no size can be read.
                    if (marker == 0xD9 || marker == 0xDA)
                    {
                        return false;
                    }
                    int segmentLength = data[pos + 2] << 8 | data[pos + 3];
                    if (segmentLength < 2 || pos + 2 + segmentLength > end)
                    {
                        return false;
                    }
                    // APP1 "Exif" segmenti: düz JPEG değil.
                    if (marker == 0xE1 && segmentLength >= 8 && data[pos + 4] == (byte)'E' && data[pos + 5] == (byte)'x' && data[pos + 6] == (byte)'i' && data[pos + 7] == (byte)'f')
                    {
                        return false;
                    }
                    // Any SOFn marker except DHT (C4), JPG (C8) and DAC (CC). The frame header is
                    // precision(1), height(2), width(2).
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        // A length of at least 7 keeps pos+8 inside the segment, since pos+2+7 ≤
                        // end.
                        if (segmentLength < 7)
                        {
                            return false;
                        }
                        height = data[pos + 5] << 8 | data[pos + 6];
                        width = data[pos + 7] << 8 | data[pos + 8];
                        return width > 0 && height > 0;
                    }
                    pos += 2 + segmentLength;
                }
            }
            return false;
        }

        public override int PhotoShutterLeadMs
        {
            get
            {
                try
                {
                    if (thisCameraDevice is CanonSDKBase canon)
                    {
                        // Canon mirrorless bodies need a 500 ms lead. Any other body, or an error
                        // reading the body type, gives 0.
                        return canon.IsMirrorlessBody ? 500 : 0;
                    }
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public override void UpdatePhotoCountdownRemaining(TimeSpan remaining)
        {
            CapturePrep prep = Volatile.Read(ref _prep);
            if (prep == null || Volatile.Read(ref prep.State) != 0)
            {
                return;
            }
            // The due time is only moved while the prep is waiting. Once the work has started
            // (State 1 or later), the shutter time it planned for stays fixed.
            Volatile.Write(ref prep.DueTicks, Stopwatch.GetTimestamp() + (long)(remaining.TotalMilliseconds * (Stopwatch.Frequency / 1000d)));
        }

        public override Task PrepareForPhotoCaptureAsync(TimeSpan untilShutter, CancellationToken ct = default)
        {
            if (thisCameraDevice is NikonBase nikon && ((BaseCameraDevice.BaseCameraDevice)nikon).IsConnected)
            {
                // Nikon autofocus is scheduled separately. The prep below is still created but is
                // skipped as "not_canon".
                ScheduleNikonCountdownAf(nikon, untilShutter, ct);
            }
            var prep = new CapturePrep(Interlocked.Increment(ref _prepGen), untilShutter);
            // The previous prep is released by the background task before the new prep is planned.
            CapturePrep replaced = Interlocked.Exchange(ref _prep, prep);
            _ = Task.Run(async () =>
            {
                // The body leaves movie mode before a photo prep.
                await ExitMovieModeIfEnteredAsync("foto geri sayımı").ConfigureAwait(false);
                await RunCapturePrepAsync(prep, replaced, ct).ConfigureAwait(false);
            });
            return Task.CompletedTask;
        }

        public override Task PrepareForVideoCaptureAsync(TimeSpan untilRecord, CancellationToken ct = default)
        {
            _ = Task.Run(() => EnterMovieModeAsync($"video geri sayımı {untilRecord.TotalSeconds:0.0} sn", ct));
            return Task.CompletedTask;
        }

        public override bool SignalsRecordingStart => true;

        public override bool SignalsShutterRelease => true;

        private async Task EnterMovieModeAsync(string reason, CancellationToken ct)
        {
            try
            {
                await EnsureInitialized().ConfigureAwait(false);
                if (_recording || ct.IsCancellationRequested)
                {
                    return;
                }
                if (thisCameraDevice is not CanonSDKBase canon || !thisCameraDevice.IsConnected)
                {
                    return;
                }
                // The flag is set before the SDK call, so an exit is still attempted later if the
                // switch throws. Failures are logged here and not thrown.
                Volatile.Write(ref _movieSwitchSinceTicks, Stopwatch.GetTimestamp());
                Interlocked.Exchange(ref _movieModeEntered, 1);
                var sw = Stopwatch.StartNew();
                await Task.Run(() => canon.EnterMovieMode(reason)).ConfigureAwait(false);
                Trace.WriteLine($"[DSLRVID] film modu ({reason}): hazır ({sw.ElapsedMilliseconds} ms)");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[DSLRVID] ⚠ film moduna geçiş ({reason}) düştü: {ex.GetType().Name}: {ex.Message} — kayıt komutu kendi yedeğiyle deneyecek");
            }
        }

        private bool IsInMovieSwitchWindow()
        {
            long since = Volatile.Read(ref _movieSwitchSinceTicks);
            if (since == 0L)
            {
                return false;
            }
            // Counts as in the switch window for 6 s after a movie mode switch started.
            return (Stopwatch.GetTimestamp() - since) * 1000L / Stopwatch.Frequency < 6000L;
        }

        private async Task ExitMovieModeIfEnteredAsync(string reason)
        {
            if (Volatile.Read(ref _movieModeEntered) == 0)
            {
                return;
            }
            if (_recording)
            {
                return;
            }
            // A disconnected or non-Canon body has nothing to exit, so only the flag is cleared.
            if (thisCameraDevice is not CanonSDKBase canon || !thisCameraDevice.IsConnected)
            {
                Interlocked.Exchange(ref _movieModeEntered, 0);
                return;
            }
            // A wedged EVF keeps the flag set, so a later call retries the exit.
            if (canon.Camera != null && canon.Camera.IsEvfWedged)
            {
                Trace.WriteLine("[DSLRVID] film modundan çıkış (" + reason + ") ERTELENDİ: SDK çağrısı dönmüyor");
                return;
            }
            // The exchange makes sure only one concurrent caller performs the exit. A failed exit
            // sets the flag again.
            if (Interlocked.Exchange(ref _movieModeEntered, 0) == 0)
            {
                return;
            }
            try
            {
                await Task.Run(() => canon.ExitMovieMode(reason)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref _movieModeEntered, 1);
                Trace.WriteLine($"[DSLRVID] ⚠ film modundan çıkış ({reason}) düştü: {ex.GetType().Name}: {ex.Message}");
            }
        }

        public override async Task SetModeAsync(CaptureMode captureMode, bool force = false)
        {
            if (captureMode == CaptureMode.Photo)
            {
                await ExitMovieModeIfEnteredAsync("mod=foto").ConfigureAwait(false);
                if (_saveToRestorePending)
                {
                    if (thisCameraDevice is CanonSDKBase canon && thisCameraDevice.IsConnected)
                    {
                        await RestoreSaveToAfterCameraTriggeredMovieAsync(canon, "mod=foto").ConfigureAwait(false);
                    }
                }
            }
            else if (captureMode == CaptureMode.Video)
            {
                // In photographer video mode the body stays out of movie mode.
                if (IsPhotographerVideoExpected())
                {
                    CamVidLog("video ekranı: fotoğrafçı modu — gövde film moduna alınmıyor (kadranı fotoğrafçı çevirir)");
                    await ExitMovieModeIfEnteredAsync("fotoğrafçı videosu").ConfigureAwait(false);
                    return;
                }
                await EnterMovieModeAsync("video ekranı", CancellationToken.None).ConfigureAwait(false);
            }
        }

        private async Task RunCapturePrepAsync(CapturePrep prep, CapturePrep replaced, CancellationToken countdownCt)
        {
            CancellationTokenRegistration reg = default;
            try
            {
                if (replaced != null)
                {
                    await ReleaseClaimedPrepAsync(replaced, "replaced", true).ConfigureAwait(false);
                }
                if (countdownCt.CanBeCanceled)
                {
                    reg = countdownCt.Register(() =>
                    {
                        // ReleasePrepAsync only acts if this prep is still current, so a cancel
                        // that arrives after a replacement leaves the new prep alone.
                        _ = Task.Run(() => ReleasePrepAsync(prep, "countdown_canceled"));
                    });
                }

                prep.SkipReason = DecidePrepPlan(prep);
                if (prep.SkipReason.Length == 0)
                {
                    await RunPreviewAfPulseAsync(prep).ConfigureAwait(false);
                    while (true)
                    {
                        // Waits in slices of at most 100 ms, so a DueTicks moved by
                        // UpdatePhotoCountdownRemaining is picked up. For example, if the shutter
                        // is due in 3000 ms and LeadMs is 1500, work starts about 1500 ms from
                        // now.
                        int wait = prep.MsUntilDue() - prep.LeadMs;
                        if (wait <= 0)
                        {
                            break;
                        }
                        await Task.Delay(Math.Min(wait, 100), prep.Cts.Token).ConfigureAwait(false);
                    }
                    // Only the transition from 0 to 1 lets the prep work run. If a release or
                    // claim has already moved State to 3, this path stops and leaves the cleanup
                    // to that caller.
                    if (Interlocked.CompareExchange(ref prep.State, 1, 0) != 0)
                    {
                        return;
                    }
                    prep.StartMsBeforeDue = prep.MsUntilDue();
                    try
                    {
                        await DoCapturePrepWorkAsync(prep).ConfigureAwait(false);
                    }
                    finally
                    {
                        Volatile.Write(ref prep.State, 2);
                        prep.Done.TrySetResult();
                    }
                }
                else
                {
                    if (Interlocked.CompareExchange(ref prep.State, 2, 0) != 0)
                    {
                        return;
                    }
                    prep.Done.TrySetResult();
                }

                // The prep expires PrepExpiryAfterDueMs after the due time. If that point has
                // already passed, it is released at once.
                int expiryMs = prep.MsUntilDue() + PrepExpiryAfterDueMs;
                if (expiryMs > 0)
                {
                    await Task.Delay(expiryMs, prep.Cts.Token).ConfigureAwait(false);
                }
                await ReleasePrepAsync(prep, "expired").ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Done is always completed, so waiters in ReleaseClaimedPrepAsync and
                // ClaimCapturePrepAsync end before their timeouts, even on an error or cancel.
                prep.Done.TrySetResult();
                reg.Dispose();
            }
        }

        private string DecidePrepPlan(CapturePrep prep)
        {
            if (thisCameraDevice is not CanonSDKBase canon)
            {
                return "not_canon";
            }
            if (!_initialized)
            {
                return "not_initialized";
            }
            if (_recording)
            {
                return "recording";
            }
            bool mirrorless;
            try
            {
                mirrorless = canon.IsMirrorlessBody;
            }
            catch
            {
                return "error";
            }
            prep.Mirrorless = mirrorless;

            int lead;
            if (mirrorless)
            {
                // For mirrorless bodies the lead is at most 1500 ms and stays 100 ms short of the
                // countdown. For example, a 1000 ms countdown gives a 900 ms lead, which is
                // skipped if it is below PreviewAfGapMs.
                lead = Math.Min(1500, prep.CountdownMs - 100);
                if (lead < PreviewAfGapMs)
                {
                    return "countdown_short";
                }
            }
            else
            {
                bool? manualFocus = null;
                try
                {
                    manualFocus = canon.IsLensManualFocus();
                }
                catch
                {
                }
                prep.LensManualFocus = manualFocus;
                // An unreadable focus switch (null) is treated as autofocus.
                int mirrorLead = manualFocus.GetValueOrDefault() ? PrepLeadMirrorMfMs : PrepLeadMirrorMs;
                // For mirror bodies the lead is capped by both constants and stays 200 ms short of
                // the countdown. For example, a 500 ms countdown gives 300 ms, which is under 400
                // and is skipped.
                lead = Math.Min(Math.Min(mirrorLead, MirrorFreezeBeforeZeroMs), prep.CountdownMs - 200);
                if (lead < 400)
                {
                    return "countdown_short";
                }
            }
            prep.LeadMs = lead;
            return "";
        }

        private async Task DoCapturePrepWorkAsync(CapturePrep prep)
        {
            if (thisCameraDevice is not CanonSDKBase canon)
            {
                prep.SkipReason = "not_canon";
                return;
            }
            var sw = Stopwatch.StartNew();
            try
            {
                await _brightness.EnsureRecoveredAsync(prep.Cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            if (_brightness.IsInPreviewMode)
            {
                try
                {
                    await _brightness.ApplyCaptureProfileAsync(prep.Cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    prep.SkipReason = "brightness_error";
                    return;
                }
            }
            if (!prep.Mirrorless)
            {
                int? aeMode = canon.ReadAeModeNow();
                // Mirror bodies continue only if the current AE mode allows leaving live view. A
                // null AE mode is reported as "ae_unreadable".
                if (!CanonSDKBase.IsLiveViewExitAllowed(aeMode))
                {
                    prep.SkipReason = aeMode.HasValue ? "basic_zone" : "ae_unreadable";
                    return;
                }
            }
            if (!await _gate.WaitAsync(500, prep.Cts.Token).ConfigureAwait(false))
            {
                prep.SkipReason = "gate_busy";
                return;
            }
            try
            {
                // Recording is checked again under the gate, because it may have started while
                // waiting.
                if (_recording)
                {
                    prep.SkipReason = "recording";
                    return;
                }
                if (!prep.Mirrorless)
                {
                    if (_liveviewrunning || _liveViewThread != null)
                    {
                        // The live view request sequence is captured before stopping. The preview
                        // is marked paused before the thread stops, so the pause is published
                        // first.
                        prep.LiveViewSeqAtStop = Interlocked.Read(ref _liveViewRequestSeq);
                        MarkPreviewPausedForCapture();
                        StopLiveViewThreadLocked();
                        prep.LiveViewStoppedByPrep = true;
                    }
                }
                // MsUntilDue is passed as a delegate, so the SDK reads the remaining time when it
                // needs it, not a fixed value.
                prep.Result = canon.PrepareCapture(prep.Gen, !prep.Mirrorless, prep.MsUntilDue);
                if (prep.Result.Skip.Length > 0)
                {
                    prep.SkipReason = prep.Result.Skip;
                }
            }
            finally
            {
                _gate.Release();
            }
            prep.WorkMs = (int)sw.ElapsedMilliseconds;
        }

        private Task ReleasePrepAsync(CapturePrep prep, string reason)
        {
            // Only the caller that swaps _prep from this prep to null does the release. Later or
            // competing releases of the same prep return without doing anything.
            if (Interlocked.CompareExchange(ref _prep, null, prep) != prep)
            {
                return Task.CompletedTask;
            }
            return ReleaseClaimedPrepAsync(prep, reason, true);
        }

        private Task ReleasePrepForLiveViewChangeAsync(string reason)
        {
            CapturePrep prep = Interlocked.Exchange(ref _prep, null);
            if (prep != null)
            {
                // Live view is not restored here, because the caller is changing live view itself.
                return ReleaseClaimedPrepAsync(prep, reason, false);
            }
            return Task.CompletedTask;
        }

        private async Task ReleaseClaimedPrepAsync(CapturePrep prep, string reason, bool restoreLiveView)
        {
            // The note is written before anything else, so NoPrepReason reports this release even
            // if the steps below fail.
            Volatile.Write(ref _lastPrepRelease, new PrepReleaseNote(reason, Stopwatch.GetTimestamp()));
            try
            {
                // State 0 means the prep work never started, so the camera holds nothing and live
                // view was never stopped. Cancelling and completing Done is all that is needed.
                if (Interlocked.CompareExchange(ref prep.State, 3, 0) == 0)
                {
                    prep.Cts.Cancel();
                    prep.Done.TrySetResult();
                    return;
                }
                prep.Cts.Cancel();
                try
                {
                    // Waits up to 5 s for a running prep to finish. After a timeout the release
                    // goes ahead anyway, so it can overlap work that is still in flight.
                    await prep.Done.Task.WaitAsync(TimeSpan.FromMilliseconds(5000L)).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                }

                uint rc = 0u;
                bool held = prep.Result?.HoldsCamera ?? false;
                if (held && thisCameraDevice is CanonSDKBase canon)
                {
                    try
                    {
                        rc = canon.ReleasePreparedCapture(prep.Gen);
                    }
                    catch (Exception)
                    {
                    }
                }

                bool lvRestored = false;
                if (prep.LiveViewStoppedByPrep)
                {
                    // Live view is restarted only if no other live view request arrived after the
                    // prep stopped it. A changed sequence means someone else now owns the live
                    // view state.
                    bool seqUnchanged = Interlocked.Read(ref _liveViewRequestSeq) == prep.LiveViewSeqAtStop;
                    if (restoreLiveView && seqUnchanged && _initialized && !_recording)
                    {
                        try
                        {
                            await StartLiveViewCoreAsync(null, 0L).ConfigureAwait(false);
                            lvRestored = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    ClearPreviewPausedForCapture();
                }
                // A release is reported only when the prep held the camera or stopped live view.
                if (held || prep.LiveViewStoppedByPrep)
                {
                    ReportCapturePrepReleased(prep, reason, rc, lvRestored);
                }
            }
            catch (Exception)
            {
            }
        }

        private string NoPrepReason()
        {
            PrepReleaseNote note = Volatile.Read(ref _lastPrepRelease);
            // A release in the last 15 s is reported as "released_<reason>". Otherwise the report
            // is "no_countdown".
            if (note != null && (Stopwatch.GetTimestamp() - note.Ticks) * 1000L / Stopwatch.Frequency < 15000L)
            {
                return "released_" + note.Reason;
            }
            return "no_countdown";
        }

        private async Task<CapturePrepClaim> ClaimCapturePrepAsync(CapturePrep prep, CancellationToken ct)
        {
            var claim = new CapturePrepClaim { Prep = prep };
            if (prep == null)
            {
                return claim;
            }
            claim.SinceCountdownStartMs = prep.MsSinceCreated();
            // If the prep is still waiting (State 0), the capture takes it over before it starts.
            // An earlier skip reason is kept, otherwise the reason becomes "not_started".
            if (Interlocked.CompareExchange(ref prep.State, 3, 0) == 0)
            {
                prep.Cts.Cancel();
                prep.Done.TrySetResult();
                if (prep.SkipReason.Length == 0)
                {
                    prep.SkipReason = "not_started";
                }
                return claim;
            }
            var sw = Stopwatch.StartNew();
            try
            {
                await prep.Done.Task.WaitAsync(TimeSpan.FromMilliseconds(4000L), ct).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                claim.Note = "prep_timeout";
            }
            catch (OperationCanceledException)
            {
                // A cancelled capture releases the prep without restoring live view, then passes
                // the cancellation on.
                prep.Cts.Cancel();
                _ = ReleaseClaimedPrepAsync(prep, "capture_canceled", false);
                throw;
            }
            claim.WaitMs = (int)sw.ElapsedMilliseconds;
            // Cancelling Cts ends the expiry wait in RunCapturePrepAsync with an
            // OperationCanceledException. After that, that path no longer releases the claimed
            // prep.
            prep.Cts.Cancel();
            return claim;
        }
    }
}
