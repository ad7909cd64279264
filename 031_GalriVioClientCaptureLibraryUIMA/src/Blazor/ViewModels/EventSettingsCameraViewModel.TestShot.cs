/*
 * Runs one test shot end to end. Guards come first, then the per-shot UI state is set up. A 3-2-1
 * countdown runs unless the capture is Desktop Editing or a photographer press is involved, and it
 * drives the on-screen ring and the camera-side countdown together while the camera prepares in
 * the background. Flash and shutter sound follow, then a capture session with completion handlers,
 * guarded by a 65-second watchdog. The finally block clears the fields the countdown and other
 * paths share: _testBodyShot, _testCountdownInterrupt and _testPrepCts.
 */
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;

public partial class EventSettingsCameraViewModel : ObservableObject, IDisposable
{
    // ═══════════════════════════════════════════════════════════════
    //  CAMERA MANAGEMENT
    // ═══════════════════════════════════════════════════════════════

    [RelayCommand]
    public async Task TakeTestShot(CameraTriggeredPhoto? bodyShot = null)
    {
        // A call made while a shot is running, or with no camera selected, returns without
        // changing anything.
        if (IsTakingShot) return;
        if (_captureService?.SelectedCamera == null) return;

        // Without live view, only a caller-supplied photographer frame may proceed. Otherwise it
        // toasts the DSLR block reason as an error for 8 s, or a generic not-ready message, and
        // logs the not_ready outcome.
        if (!IsLiveViewReady && bodyShot == null)
        {
            var blockReason = (_captureService?.SelectedCamera as GalriVio.Client.CaptureLibrary.Interfaces.IDslrAdvancedSettings)?.LiveViewBlockReason;
            if (!string.IsNullOrEmpty(blockReason))
                _toast?.Show(LiveViewBlockMessage(blockReason), null, ToastType.Error, 8000, nameof(TakeTestShot));
            else
                _toast?.Show(_l10n?["CameraNotReady"] ?? "Camera not ready", null, ToastType.Info, AutoReadDslrIntervalMs, nameof(TakeTestShot));
            _telemetry?.Log("camera_test_shot_result", ("camera_type", CameraTypeTag(ConnectedCamera)), ("is_dslr", ConnectedCamera?.IsDslr ?? false), ("outcome", "not_ready"), ("block_reason", blockReason ?? ""));
            return;
        }

        IsTakingShot = true;
        ShowRetakeButton = false;
        InvalidateZoomResolutionWarning();
        // Snapshots the zoom epoch for this shot right after invalidating the resolution warning.
        _testShotZoomEpoch = _zoomResolutionEpoch;
        var isDesktopCapture = _captureService.SelectedCamera?.Id?.DeviceType?.Value == "DesktopEditing";
        var photographerTriggerWaiting = _captureService.IsCameraTriggeredCaptureActive;

        // Yeni çekim başlıyor — önceki çekimden kalıp hiç tüketilmemiş bir basış varsa
        // bu çekime karıştırmadan atla.
        if (photographerTriggerWaiting && bodyShot == null)
        {
            _captureService.DiscardPendingCameraTriggeredPhoto("test çekimi başladı: önceki basış sayılmaz");
        }

        _testBodyShot = bodyShot;
        _testShotStartedAt = DateTimeOffset.Now;

        // True when the service already awaits a camera press or a frame was passed in; either
        // case skips the countdown and the countdown overlay.
        var bodyShotWaiting = photographerTriggerWaiting || bodyShot != null;

        // Geri sayım yalnızca Desktop Editing değilse ve fotoğrafçı basışı beklenmiyorsa.
        if (!isDesktopCapture && !bodyShotWaiting)
        {
            CountdownValue = 3;
            CountdownResetting = true; // Snap content/arc to 3 instantly
            CountdownDashOffset = CountdownRingCircumference;
        }

        ShowCountdownOverlay = !isDesktopCapture && !bodyShotWaiting;
        if (photographerTriggerWaiting && bodyShot == null)
        {
            PreviewOverlayMessage = _l10n?["PhotographerModeWaiting"] ?? "Waiting for the photographer…";
        }

        var testShotCamera = ConnectedCamera;
        _telemetry?.Log("camera_test_shot_started", ("camera_type", CameraTypeTag(testShotCamera)), ("is_dslr", testShotCamera?.IsDslr ?? false), ("flash_enabled", FlashEffectEnabled), ("brightness", Brightness), ("rotation", RotationDisplay), ("is_flipped", IsFlipped), ("is_portrait", IsPortrait));

        try
        {
            // Photo mode is set before any timing starts; a failure here lands in the catch.
            await _captureService.SelectedCamera?.SetModeAsync(CaptureMode.Photo, true);

            if (!isDesktopCapture && !bodyShotWaiting)
            {
                var testCamera = _captureService.SelectedCamera;
                int leadMsT;
                // Lead is clamped to 0–600 ms, and any exception reading it falls back to 0.
                // Example: lead 200 gives the camera a 2.8 s countdown.
                try { leadMsT = Math.Clamp(testCamera?.PhotoShutterLeadMs ?? 0, 0, 600); } catch { leadMsT = 0; }
                // Total countdown is 3000 ms long, so the capture itself fires at 3000 − leadMs.
                var testCountdown = TimeSpan.FromSeconds(3) - TimeSpan.FromMilliseconds(leadMsT);
                if (testCamera != null)
                {
                    // Both camera calls are fire-and-forget; prepToken lets the finally block
                    // cancel preparation, and prep errors are swallowed.
                    _ = Task.Run(() => testCamera.NotifyCaptureCountdownStartedAsync(testCountdown));

                    _testPrepCts = new CancellationTokenSource();
                    var prepToken = _testPrepCts.Token;
                    _ = Task.Run(async () =>
                    {
                        try { await testCamera.PrepareForPhotoCaptureAsync(TimeSpan.FromSeconds(3), prepToken); } catch { }
                    });
                }
                // Gives the snap-to-3 state a moment to apply before CountdownResetting is cleared
                // and the ring animates.
                await Task.Delay(50);

                CountdownResetting = false;
                // RunContinuationsAsynchronously keeps whoever completes the interrupt from
                // running this loop's continuation inline.
                var countdownInterrupt = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                _testCountdownInterrupt = countdownInterrupt;
                for (var i = 3; i >= 1; i--)
                {
                    // Feed the camera-side countdown the same time the on-screen ring uses.
                    testCamera?.UpdatePhotoCountdownRemaining(TimeSpan.FromSeconds(i) - TimeSpan.FromMilliseconds(leadMsT));
                    CountdownValue = i;
                    // The ring empties by thirds: i=3 gives 2/3 of the circumference, i=1 gives 0.
                    CountdownDashOffset = CountdownRingCircumference * (i - 1) / 3.0;
                    await PlayCountdownBeepAsync();
                    // Only the last step is shortened by the lead, so with lead 200 the waits are
                    // 1000, 1000 and 800 ms, 2800 ms in all; completing the interrupt ends a wait
                    // early.
                    var waitStep = Task.Delay(i == 1 ? 1000 - leadMsT : 1000);
                    await Task.WhenAny(waitStep, countdownInterrupt.Task);
                    if (_testBodyShot != null) break; // photographer clicked during countdown — stop and fire now
                }
                _testCountdownInterrupt = null;
            }

            ShowCountdownOverlay = false;

            // Flash/Efekt
            if (FlashEffectEnabled && !isDesktopCapture && !photographerTriggerWaiting && _testBodyShot == null)
            {
                ShowFlash = true;
                await Task.Delay(_captureService.SelectedCamera?.Id?.DeviceType == GalriVio.CaptureLibrary.Core.Models.CameraType.Webcam ? 500 : 80);
            }

            if (!isDesktopCapture && !photographerTriggerWaiting && _testBodyShot == null)
                PlayShutterSoundAsync(); // fire & forget

            // Handlers are attached before CaptureAsync so completion events from this session
            // reach them.
            var capture = _captureService.GenerateNewCaptureSession(new CaptureRequest(MediaType.Image));
            capture.LocalCaptureCompleted += Capture_LocalCaptureCompleted;
            capture.ProcessCompleted += Capture_ProcessCompleted;

            // Son güvenlik ağı: 65 sn içinde çekim bitmezse durumu sıfırla.
            _testShotWatchdog?.Cancel();
            // Any earlier watchdog is cancelled first, so only the latest shot can time out. The
            // continuation runs on a thread-pool thread.
            _testShotWatchdog = new CancellationTokenSource();
            var watchdogToken = _testShotWatchdog.Token;
            _ = Task.Delay(TimeSpan.FromSeconds(65), watchdogToken).ContinueWith(t =>
            {
                // Does nothing if the watchdog was cancelled or the shot has already ended by another path.
                if (t.IsCanceled || !IsTakingShot) return;
                IsTakingShot = false;
                ShowCountdownOverlay = false;
                ShowRetakeButton = true;
                _toast?.Show(_l10n?["CaptureTimeoutMessage"] ?? "No photo was produced — please try again.", null, ToastType.Warning);
            }, TaskScheduler.Default);

            // Fotoğrafçı Modu: fotoğrafçının tetiklediği kare bu çekimde kullanılır.
            var cameraTriggered = _testBodyShot;
            // A passed-in frame is handed to the service, except when the service was itself
            // already waiting for the press.
            if (cameraTriggered != null && !photographerTriggerWaiting)
                _captureService.UseCameraTriggeredPhotoForNextCapture(cameraTriggered);

            // After a normal return IsTakingShot is still true; in this method only the catch and
            // the watchdog clear it.
            await _captureService.CaptureAsync(capture);
        }
        catch (Exception ex)
        {
            // On error the watchdog is cancelled so it cannot toast a second time for the same
            // shot.
            _testShotWatchdog?.Cancel();
            ShowCountdownOverlay = false;
            IsTakingShot = false;
            _toast?.Show(ex.Message, null, ToastType.Error, 4000);
            _telemetry?.Log("camera_test_shot_result", ("camera_type", CameraTypeTag(testShotCamera)), ("is_dslr", testShotCamera?.IsDslr ?? false), ("outcome", "error"));
        }
        finally
        {
            // Runs on success and on error: clears the per-shot fields, cancels background prep,
            // and notifies whichever camera is selected now.
            ShowFlash = false;
            if (photographerTriggerWaiting)
                PreviewOverlayMessage = null;
            _testCountdownInterrupt = null;
            _testBodyShot = null;
            try { _testPrepCts?.Cancel(); } catch { }
            _testPrepCts = null;
            CountdownResetting = false;
            var completedCamera = _captureService?.SelectedCamera;
            if (completedCamera != null) _ = Task.Run(() => completedCamera.NotifyCaptureCompletedAsync());
        }
    }
}
