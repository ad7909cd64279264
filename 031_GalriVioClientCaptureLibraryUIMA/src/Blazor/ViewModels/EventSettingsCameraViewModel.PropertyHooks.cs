using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels
{
    public partial class EventSettingsCameraViewModel : ObservableObject
    {
        partial void OnIsAddCameraModalOpenChanged(bool value)
        {
            if (!value)
                StopGoProLogPolling();
        }

        /// <summary>
        /// CaptureFormatControlsDisabled depends on IsTakingShot, so its binding must refresh too.
        /// </summary>
        partial void OnIsTakingShotChanged(bool value)
        {
            OnPropertyChanged(nameof(CaptureFormatControlsDisabled));
        }

        partial void OnAutoReadDslrEnabledChanged(bool value)
        {
            if (value)
                StartAutoReadDslrTimer();
            else
                StopAutoReadDslrTimer();
        }

        /// <summary>
        /// 4 s is 40,000,000 ticks of 100 ns.
        /// </summary>
        private static readonly long LiveViewFreshnessTicks = TimeSpan.FromSeconds(4).Ticks;

        private static readonly TimeSpan CameraErrorToastAdjacency = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan CameraErrorToastCooldown = TimeSpan.FromSeconds(30);

        // Maps the capture failure code to the dedicated localized message, falling back to
        // the raw message and finally the generic CameraError key.
        private void ShowCameraErrorToast(Exception ex)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                string errorMessage;
                switch (ex.Message)
                {
                    case "CAMERA_PERMISSION_DENIED":
                        errorMessage = _l10n?["CameraPermissionDenied"] ?? "";
                        break;
                    case "CAMERA_IN_USE":
                        errorMessage = _l10n?["CameraInUseMessage"] ?? "";
                        break;
                    case "CAMERA_UNAVAILABLE":
                        errorMessage = _l10n?["CameraUnavailableMessage"] ?? "";
                        break;
                    case "CAMERA_RESOURCE_EXHAUSTED":
                        errorMessage = _l10n?["CameraResourceExhaustedMessage"] ?? "";
                        break;
                    case "VIRTUAL_CAMERA_NOT_STREAMING":
                        errorMessage = _l10n?["VirtualCameraNotStreamingMessage"] ?? "";
                        break;
                    default:
                        errorMessage = !string.IsNullOrWhiteSpace(ex.Message)
                            ? ex.Message
                            : _l10n?["CameraError"] ?? "";
                        break;
                }
                _toast.Show(errorMessage, null, ToastType.Error, 6000);
            });
        }

        private void NotifyCameraTestShotCompleted(GalriVio.Client.CaptureLibrary.Interfaces.ICaptureDevice? completedCamera)
        {
            if (completedCamera == null) return;
            _ = Task.Run(() => completedCamera.NotifyCaptureCompletedAsync());
        }

#if false // repeats TakeTestShot of EventSettingsCameraViewModel.TestShot.cs (the copy the page and view model call), on an older capture API: KEEP out
        public async Task TakeTestShot(CameraModel? testShotCamera, TimeSpan testCountdown)
        {
            var testCamera = testShotCamera?.Device;
            // Rejects a second shot while one is running or counting down, and needs both the
            // model and its device.
            if (IsTakingShot || ShowCountdownOverlay || testShotCamera == null || testCamera == null) return;
            ShowCountdownOverlay = false; CountdownValue = 0;
            IsTakingShot = true;
            var ticket = CaptureTicketLedger.Current.IssueSingleShot(
                testShotCamera.LaunchCode ?? "UNKNOWN");
            try
            {
                // Not awaited, so the camera's reply does not delay the capture start.
                _ = Task.Run(() => testCamera.NotifyCaptureCountdownStartedAsync(testCountdown));
                // Without _cts, neither the preparation nor the watchdog can be cancelled.
                var prepToken = _cts?.Token ?? CancellationToken.None;
                var timeout = TimeSpan.FromSeconds(testShotCamera.GetTimeoutSeconds());

                var capture = await _captureService.StartCaptureAsync(
                    () => testCamera.PrepareForPhotoCaptureAsync(testCountdown, prepToken),
                    testCamera,
                    testCountdown,
                    timeout,
                    ticket);

                capture.LocalCaptureCompleted += Capture_LocalCaptureCompleted;
                capture.ProcessCompleted += Capture_ProcessCompleted;

                // Watchdog for a shot that never finishes: it fires after the countdown plus the
                // camera timeout, e.g. 3 s + 10 s = 13 s after the capture starts. Cancelling _cts
                // cancels it.
                _ = Task.Delay(testCountdown + timeout, prepToken).ContinueWith(ProcessCompleted);

                async Task ProcessCompleted(Task t)
                {
                    // A cancelled delay, or IsTakingShot already cleared by a normal completion,
                    // means the shot has ended and there is nothing to time out.
                    if (t.IsCanceled || !IsTakingShot) return;
                    // Handlers are removed before cancelling so a late completion cannot act on a
                    // shot already reported as timed out. Each step is guarded so one failure does
                    // not skip the rest.
                    try { capture.LocalCaptureCompleted -= Capture_LocalCaptureCompleted; } catch { }
                    try { capture.ProcessCompleted -= Capture_ProcessCompleted; } catch { }
                    try { if (_captureService != null) await _captureService.CancelCaptureAsync(); } catch { }
                    // The continuation runs off the UI thread, so bound properties and the toast
                    // are updated on the main thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ShowCountdownOverlay = false;
                        IsTakingShot = false;
                        _toast?.Show(_l10n?["TestShotTimeout"] ?? "Test shot timed out", null, ToastType.Error, 4000);
                        _telemetry?.Log("camera_test_shot_result", ("camera_type", CameraTypeTag(testShotCamera)), ("is_dslr", testShotCamera?.IsDslr ?? false), ("outcome", "timeout"));
                    });
                }
            }
            catch (Exception ex)
            {
                // Clearing IsTakingShot here matters because the guard above blocks every later
                // test shot until it is false.
                ShowCountdownOverlay = false;
                IsTakingShot = false;
                _toast?.Show($"{ex.Message}", null, ToastType.Error, 4000);
                _telemetry?.Log("camera_test_shot_result", ("camera_type", CameraTypeTag(testShotCamera)), ("is_dslr", testShotCamera?.IsDslr ?? false), ("outcome", "error"));
            }
        }
#endif
    }
}
