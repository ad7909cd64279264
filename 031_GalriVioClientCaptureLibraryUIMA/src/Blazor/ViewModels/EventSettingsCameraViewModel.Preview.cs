using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using Microsoft.JSInterop;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;

public partial class EventSettingsCameraViewModel : ObservableObject, IDisposable
{
    public async Task SwitchCameraTabAsync(string cameraId)
    {
        CameraModel camera = ConnectedCamera;

        _telemetry?.Log("camera_tab_clicked", 
            ("camera_type", CameraTypeTag(camera)), 
            ("is_offline", camera?.IsOffline ?? false), 
            ("is_dslr", camera?.IsDslr ?? false));
    }

    public Task RefreshCameraListAsync()
    {
        return OpenAddCameraModalAsync();
    }

    public bool CanUseAutoRotation => _captureService?.CanUseAutomaticRotation == true;
    public bool IsAutoRotation => _captureService?.IsSelectedCameraRotationAutomatic == true;

    /// <summary>Runs when the user presses the "AUTO" button — restores sensor-driven rotation.</summary>
    public void SetAutoRotation()
    {
        // The rotation is reset before the UI refresh so the refreshed properties and transform
        // reflect automatic mode.
        _captureService?.ResetSelectedCameraRotationToAutomatic();
        RefreshRotationUi();
        _telemetry?.Log("camera_rotation_changed", 
            ("camera_type", CameraTypeTag(ConnectedCamera)), 
            ("rotation", "auto"), 
            ("is_portrait", IsPortrait));
    }

    /// <summary>Runs when the phone is physically rotated — re-evaluates the preview for the new orientation.</summary>
    private void OnDisplayInfoChangedForAutoRotation(object sender, Microsoft.Maui.Devices.DisplayInfoChangedEventArgs e)
    {
        // Without auto-rotation support, orientation changes leave the preview untouched.
        if (!CanUseAutoRotation)
        {
            return;
        }

        // Hop to the main thread before touching JS/view models.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(RefreshRotationUi);
    }

    private void RefreshRotationUi()
    {
        OnPropertyChanged(nameof(RotationDisplay));
        OnPropertyChanged(nameof(IsPortrait));
        OnPropertyChanged(nameof(IsAutoRotation));
        UpdateJsTransform();
    }

    /// <summary>
    /// Called when user clicks rotation button.
    /// Cycles: Landscape → Left (270°) → Inverted (180°) → Right (90°) → Landscape.
    /// Also syncs rotation to the selected camera device.
    /// </summary>
    public void RotateCamera()
    {
        // Read before the rotation is written, so an active zoom can be mapped from the old
        // orientation to the new one.
        var previous = Rotation;
        var next = Rotation switch
        {
            CameraRotation.None => CameraRotation.Rotate270,
            CameraRotation.Rotate90 => CameraRotation.None,
            CameraRotation.Rotate180 => CameraRotation.Rotate90,
            CameraRotation.Rotate270 => CameraRotation.Rotate180,
            _ => CameraRotation.None
        };

        var currentCamera = _captureService?.SelectedCamera;

        _captureService?.SetSelectedCameraRotationManually(next);
        if (currentCamera != null && currentCamera.SupportsDigitalZoom)
        {
            if (currentCamera.DigitalZoom.IsActive)
            {
                // Carry an active zoom over to the new rotation.
                currentCamera.SetDigitalZoom(DigitalZoomMath.OnRotationChanged(
                    currentCamera.DigitalZoom, previous, next));
            }
        }

        // A test shot taken under the old rotation no longer describes the preview, so its warning
        // is dropped.
        InvalidateZoomResolutionWarning();
        OnPropertyChanged(nameof(RotationDisplay));
        OnPropertyChanged(nameof(IsPortrait));
        OnPropertyChanged(nameof(IsAutoRotation));
        UpdateJsTransform();
        _telemetry?.Log("camera_rotation_changed", 
            ("camera_type", CameraTypeTag(ConnectedCamera)), 
            ("rotation", RotationDisplay), 
            ("is_portrait", IsPortrait));
    }

    /// <summary>
    /// Called when user clicks flip button.
    /// Toggles horizontal mirror on the selected camera device via SetPreviewMirror.
    /// </summary>
    public void ToggleFlip()
    {
        // Any mode other than None, not only Horizontal, switches back to None.
        var newMode = Mirror == PreviewMirrorMode.None ? PreviewMirrorMode.MirrorHorizontal : PreviewMirrorMode.None;
        _captureService?.SelectedCamera?.SetPreviewMirror(newMode);
        OnPropertyChanged(nameof(IsFlipped));
        UpdateJsTransform();
        _telemetry?.Log("camera_preview_flip_toggled",
            ("camera_type", CameraTypeTag(ConnectedCamera)),
            ("is_flipped", IsFlipped));
    }

    /// <summary>
    /// Toggles horizontal mirror on the RESULT media only (photo or video).
    /// Live preview is unaffected.
    /// </summary>
    public void ToggleResultFlip()
    {
        var current = _captureService?.SelectedCamera;
        // With no selected camera nothing changes and nothing is logged.
        if (current == null) return;
        current.SetResultMirror(!current.IsResultMirror);
        OnPropertyChanged(nameof(IsResultFlipped));
        _telemetry?.Log("camera_result_flip_toggled",
            ("camera_type", CameraTypeTag(ConnectedCamera)),
            ("is_result_flipped", IsResultFlipped));
    }

    // Flash effect settings from local database
    public bool FlashEffectEnabled => _settingsService?.GetValue<bool?>("FlashEffectEnabled") ?? false;
    public int FlashThickness => _settingsService?.GetValue<int?>("FlashEffectThickness") ?? 41;
    public string FlashColor => _settingsService?.GetValue<string>("FlashEffectColor") ?? "#FFFFFF";

    // ════════════════════════════════════════════════════
    //  JS PREVIEW TRANSFORM (rotation + flip via CSS)
    // ════════════════════════════════════════════════════

    /// <summary>
    /// Applies preview rotation + mirror + zoom via JS/CSS.
    /// Combines the preview rotation with the user-controlled rotation and flip.
    /// </summary>
    private void UpdateJsTransform()
    {
        var js = _js;
        if (js == null) return;

        // Combines both rotations in degrees, e.g. 270 + 180 = 450, and 450 % 360 = 90.
        var totalRot = (_previewRotation + UserRotationDegrees) % 360;
        var flipH = Mirror == PreviewMirrorMode.MirrorHorizontal;
        var zoom = PreviewTransformJs.CameraZoom(_captureService?.SelectedCamera);
        var mirror = Mirror;

        // Values are read now and the JS call is queued without awaiting, so the preview gets the
        // state at call time even if it changes before the dispatch runs.
        _ = _uiDispatcher.InvokeAsync(async () =>
        {
            await PreviewTransformJs.ApplyAsync(js, totalRot, flipH, false, zoom, mirror);
        });
    }

    /// <summary>
    /// Re-applies the saved rotation, mirror and zoom to the live preview.
    /// </summary>
    public async Task ApplySavedTransformAsync()
    {
        // Unlike UpdateJsTransform, this runs on the caller's context and a JS failure reaches the
        // caller.
        if (_js == null) return;
        var totalRot = (_previewRotation + UserRotationDegrees) % 360;
        var flipH = Mirror == PreviewMirrorMode.MirrorHorizontal;
        await PreviewTransformJs.ApplyAsync(_js, totalRot, flipH, false, PreviewTransformJs.CameraZoom(_captureService?.SelectedCamera), Mirror);
    }

    /// <summary>User rotation as degrees: Landscape=0, Right=90, Inverted=180, Left=270.</summary>
    private int UserRotationDegrees => Rotation switch
    {
        CameraRotation.Rotate90    => 90,
        CameraRotation.Rotate180 => 180,
        CameraRotation.Rotate270     => 270,
        _                       => 0,
    };

    /// <summary>Called from the brightness slider. Forwards the value to the selected camera and the preview.</summary>
    public void OnBrightnessChanged(int value)
    {
        _captureService?.SelectedCamera?.SetPreviewBrightness(value);
        // The CSS brightness is updated without awaiting; the camera value above is set first.
        _ = _js?.InvokeVoidAsync("CameraManager.setBrightness", value).AsTask();
        OnPropertyChanged(nameof(Brightness));
        OnPropertyChanged(nameof(BrightnessDisplay));
    }

    /// <summary>
    /// Enables pinch/wheel zoom and drag panning on the camera preview.
    /// </summary>
    public async Task EnableZoomDragAsync()
    {
        var js = _js;
        // Both are read once; the reference is what JS uses to call OnZoomDragEnd, so without it
        // zoom/drag is not enabled.
        var dotNetRef = _zoomDragRef;
        if (js == null || dotNetRef == null) return;
        try
        {
            await js.InvokeVoidAsync("CameraPoller.enableZoomDrag", dotNetRef);
        }
        catch (Exception ex)
        {
            // Failure is only traced; the caller continues without zoom/drag.
            System.Diagnostics.Trace.WriteLine($"[ZOOM] enableZoomDrag failed ({ex.GetType().Name}: {ex.Message})");
        }
    }

    /// <summary>
    /// Removes the zoom/pan listeners from the camera preview.
    /// </summary>
    public async Task DisableZoomDragAsync()
    {
        var js = _js;
        if (js == null) return;
        try
        {
            await js.InvokeVoidAsync("CameraPoller.disableZoomDrag");
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"[ZOOM] disableZoomDrag failed ({ex.GetType().Name}: {ex.Message})");
        }
    }

    /// <summary>
    /// Called from the preview's pinch, the mouse wheel or the zoom slider.
    /// Applies the new digital zoom level to the selected camera.
    /// </summary>
    public async Task OnZoomChanged(double value)
    {
        var cameraBefore = _captureService?.SelectedCamera;
        if (cameraBefore == null || !cameraBefore.SupportsDigitalZoom) return;

        // Race guard: a newer zoom input supersedes this one while the
        // aspect lookup below is awaited.
        var seq = ++_zoomChangeSeq;

        // The displayed aspect is best-effort; when unavailable 0 is passed on.
        double aspect = 0;
        var js = _js;
        if (js != null)
        {
            try
            {
                aspect = await js.InvokeAsync<double>("CameraPoller.getDisplayedAspect");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    $"[ZOOM] getDisplayedAspect failed ({ex.GetType().Name}: {ex.Message})");
            }
        }

        if (seq != _zoomChangeSeq) return; // a newer pinch/wheel/slider value won
        var camera = _captureService?.SelectedCamera;
        if (camera == null || camera != cameraBefore) return; // switched cameras meanwhile

        // An aspect of 0 is passed when the displayed aspect could not be read.
        var updated = DigitalZoomMath.WithZoom(camera.DigitalZoom, value, aspect);

        // Nothing changed — skip the camera write.
        if (updated == camera.DigitalZoom) return;

        camera.SetDigitalZoom(updated);
        UpdateJsTransform();
        InvalidateZoomResolutionWarning();
        OnPropertyChanged(nameof(ZoomLevel));
        OnPropertyChanged(nameof(ZoomDisplay));
    }

    /// <summary>
    /// Resets the digital zoom back to "no zoom" and updates the preview transform.
    /// </summary>
    public void ResetZoom()
    {
        var camera = _captureService?.SelectedCamera;
        if (camera == null || !camera.SupportsDigitalZoom) return;
        _zoomChangeSeq++; // cancel any in-flight zoom-input awaits
        camera.SetDigitalZoom(DigitalZoom.None);
        UpdateJsTransform();
        InvalidateZoomResolutionWarning();
        OnPropertyChanged(nameof(ZoomLevel));
        OnPropertyChanged(nameof(ZoomDisplay));
    }

    /// <summary>
    /// Called from JS when a drag on the zoomed preview ends, with the new
    /// display center and the displayed aspect.
    /// </summary>
    [JSInvokable]
    public Task OnZoomDragEnd(double u, double v, double aspect)
    {
        var camera = _captureService?.SelectedCamera;
        // Drags are ignored at no zoom since there is nothing to pan.
        if (camera == null || !camera.SupportsDigitalZoom || !camera.DigitalZoom.IsActive)
            return Task.CompletedTask;

        var mirror = Mirror;
        // Uses the current mirror so the dragged display center is converted with the same
        // mirroring the preview shows.
        camera.SetDigitalZoom(DigitalZoomMath.FromDisplayCenter(camera.DigitalZoom, u, v, aspect, mirror));

        // Re-apply the preview transform when the stored center differs from
        // the dragged one (e.g. after clamping).
        var (u2, v2) = DigitalZoomMath.ToDisplayCenter(camera.DigitalZoom, mirror);
        // The 1e-6 tolerance ignores round-off; when the centers match, the preview already shows
        // the dragged position and needs no update.
        if (Math.Abs(u2 - u) > 1e-6 || Math.Abs(v2 - v) > 1e-6)
            UpdateJsTransform();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Zoom, rotation or camera changed — hides
    /// <see cref="ZoomLowResolutionWarning"/> until the next test shot and
    /// advances <see cref="_zoomResolutionEpoch"/> so an in-flight test shot
    /// cannot write back a stale height.
    /// </summary>
    private void InvalidateZoomResolutionWarning()
    {
        // The epoch advances even when no warning is shown, so a test shot still in flight cannot
        // set one afterwards.
        _zoomResolutionEpoch++;
        // A property change is raised only when the visible warning actually goes away.
        if (_zoomLowResolutionHeight == null)
        {
            return;
        }

        _zoomLowResolutionHeight = null;
        OnPropertyChanged(nameof(ZoomLowResolutionWarning));
    }

    /// <summary>
    /// After a test shot completes, shows a warning when zoom is active and the
    /// photo's height is below 1080.
    /// </summary>
    private void UpdateZoomResolutionWarning(byte[] photoBytes)
    {
        if (_testShotZoomEpoch != _zoomResolutionEpoch)
        {
            // Zoom/rotate/camera changed after shutter; stale shot dimensions
            // would otherwise land on top of a reset warning state.
            return;
        }

        var zoom = PreviewTransformJs.CameraZoom(_captureService?.SelectedCamera);
        if (!zoom.IsActive)
        {
            return;
        }

        var h = _imageService.GetImageDimensions(photoBytes).Height;
        // A height of 0 or less means the size could not be read; e.g. 720 shows the warning, 1080
        // does not.
        if (h <= 0 || h >= 1080)
        {
            return;
        }

        _zoomLowResolutionHeight = h;
        OnPropertyChanged(nameof(ZoomLowResolutionWarning));
    }

    /// <summary>Called on component init — sync slider/rotation state with saved camera settings.</summary>
    private void RestoreSavedAdjustments()
    {
        // Falls back to 0 when there is no capture service or no saved value.
        var savedBrightnessPositive = _captureService?.GetSelectedCameraBrightness() ?? 0;
        var camera = _captureService?.SelectedCamera;
        if (camera != null)
        {
            // Written only when different, so an unchanged value causes no camera write.
            if (camera.PreviewBrightness != savedBrightnessPositive)
            {
                camera.SetPreviewBrightness(savedBrightnessPositive);
            }
            // Cameras implementing IDslrAdvancedSettings get 0 in the CSS preview, while the saved
            // value is still set on the camera above.
            var brightnessForJs = camera is IDslrAdvancedSettings ? 0 : savedBrightnessPositive;
            _ = _js?.InvokeVoidAsync("CameraManager.setBrightness", brightnessForJs).AsTask();
        }
        OnPropertyChanged(nameof(Brightness));
        OnPropertyChanged(nameof(BrightnessDisplay));
        OnPropertyChanged(nameof(RotationDisplay));
        OnPropertyChanged(nameof(IsPortrait));
        OnPropertyChanged(nameof(IsFlipped));
        OnPropertyChanged(nameof(IsResultFlipped));
        OnPropertyChanged(nameof(SupportsDigitalZoom));
        OnPropertyChanged(nameof(ZoomLevel));
        OnPropertyChanged(nameof(ZoomDisplay));
    }

    // ═══════════════════════════════════════════════════
    //  CAMERA-TRIGGERED CAPTURE
    // ═══════════════════════════════════════════════════

    /// <summary>
    /// True while capture is triggered from the camera itself.
    /// </summary>
    public bool IsCameraTriggeredCaptureActive =>
        _captureService?.IsCameraTriggeredCaptureActive == true;

    /// <summary>
    /// True when the selected camera supports camera-triggered capture.
    /// </summary>
    public bool SupportsCameraTriggeredCapture =>
        _captureService?.SupportsCameraTriggeredCapture == true;

    /// <summary>
    /// Explains why the capture buttons are off in photographer mode.
    /// See PhotographerModeHint.
    /// </summary>
    public PhotographerModeHintKind PhotographerModeNote =>
        PhotographerModeHint.For(SupportsCameraTriggeredCapture,
            _captureService?.SupportsCameraTriggeredVideo == true);

    /// <summary>
    /// Handles a photo taken on the camera body. During a test shot's countdown
    /// the body shot is adopted as the test shot; otherwise, when no shot is
    /// running, a test shot is started with it.
    /// </summary>
    private void OnCameraTriggeredPhotoForTestShot(object sender, CameraTriggeredPhoto photo)
    {
        if (IsTakingShot)
        {
            var interrupt = _testCountdownInterrupt;
            // Only a body photo received after this test shot started is adopted, so a late photo
            // from before the shutter cannot replace it; with no pending countdown it is dropped.
            if (interrupt != null && !interrupt.Task.IsCompleted
                && photo.ReceivedAt >= _testShotStartedAt)
            {
                // Own body shot during the countdown — adopt it as the test
                // shot and end the countdown early.
                _testBodyShot = photo;
                // Cancel can throw once the countdown's token source is disposed, so it is
                // guarded; the body shot is stored before TrySetResult so the awaiting countdown
                // finds it when it resumes.
                try { _testPrepCts?.Cancel(); } catch { /* countdown already gone */ }
                interrupt.TrySetResult();
            }
            return;
        }

        // Hop to the main thread before touching view-model state.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            // Checked again on the main thread because another shot may have started between the
            // event and this dispatch.
            if (IsTakingShot)
            {
                return;
            }
            _ = TakeTestShot(photo);
        });
    }

    /// <summary>
    /// Test shot processing finished. Only an error result is handled here;
    /// it resets the overlay and shows the error unless it was canceled.
    /// </summary>
    private void Capture_ProcessCompleted(object sender, EventArgs e)
    {
        var captureResult = sender as CaptureResultEntity;
        if (captureResult != null)
        {
            // ProcessCompleted is always detached, but on success LocalCaptureCompleted stays
            // attached because that handler owns the success path.
            try { captureResult.ProcessCompleted -= Capture_ProcessCompleted; } catch { }
            if (!captureResult.IsError)
            {
                return;
            }
            // On error LocalCaptureCompleted is detached too, so a failed shot is never also shown
            // as completed.
            try { captureResult.LocalCaptureCompleted -= Capture_LocalCaptureCompleted; } catch { }
        }

        // Stops the watchdog so it cannot report a second failure for a shot already ended here.
        _testShotWatchdog?.Cancel();
        var resultCode = captureResult?.ResultCode;
        var isCanceled = resultCode == CaptureResultCode.CanceledByUser;
        var camera = ConnectedCamera;
        _telemetry?.Log("camera_test_shot_result",
            ("camera_type", CameraTypeTag(camera)),
            ("is_dslr", camera?.IsDslr ?? false),
            ("outcome", isCanceled ? "canceled" : "failed"),
            ("result_code", resultCode?.ToString() ?? ""),
            ("error_message", TrimTel(captureResult?.ErrorMessage)));

        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            ShowCountdownOverlay = false;
            ShowFlash = false;
            IsTakingShot = false;

            // Canceled shots get no toast, and neither does a failure within
            // CameraErrorToastAdjacency of a camera error, so one fault produces one toast. The
            // overlay and IsTakingShot are reset either way.
            if (isCanceled || DateTime.UtcNow - _lastCameraErrorAtUtc <= CameraErrorToastAdjacency)
            {
                return;
            }

            var errorMessage = captureResult?.ErrorMessage;
            string message;
            try
            {
                // If the message lookup throws, the generic text is used instead. With a camera
                // message the toast stays 6000 ms, otherwise AutoReadDslrIntervalMs.
                message = !string.IsNullOrWhiteSpace(errorMessage)
                    ? PopupService.ResolveCameraErrorMessage(errorMessage)
                    : _l10n?["TestShotFailed"] ?? "Test shot failed";
            }
            catch
            {
                message = _l10n?["TestShotFailed"] ?? "Test shot failed";
            }
            _toast?.Show(message, null, ToastType.Warning,
                string.IsNullOrWhiteSpace(errorMessage) ? AutoReadDslrIntervalMs : 6000);
        });
    }

    /// <summary>
    /// Test shot saved locally — shows the captured photo in the preview and
    /// offers a retake.
    /// </summary>
    private async void Capture_LocalCaptureCompleted(object sender, EventArgs e)
    {
        var captureResult = sender as CaptureResultEntity;
        if (captureResult != null)
        {
            // Both handlers are detached first so ProcessCompleted cannot later report an error
            // for a shot already shown as saved.
            try { captureResult.LocalCaptureCompleted -= Capture_LocalCaptureCompleted; } catch { }
            try { captureResult.ProcessCompleted -= Capture_ProcessCompleted; } catch { }
        }

        try
        {
            _testShotWatchdog?.Cancel();
            // Returning here still runs the finally block, so IsTakingShot is cleared on every
            // path.
            if (sender is not CaptureResultEntity result)
            {
                return;
            }

            // Kept before the image lookup, so the result is stored even when the image record or
            // file is missing.
            _lastCaptureResult = result;
            OnPropertyChanged(nameof(CanRequestAiSuggestion));

            // If the repository is not this SQLite type, the cast throws and the shot is logged
            // with outcome "error".
            var image = ((BaseRepositorySQLite<ImageLocalEntity>)_imageService.Repository).GetById(result.ResultMediaLocalId);
            if (image == null)
            {
                return;
            }

            if (_js != null)
            {
                byte[] photoBytes = null;
                if (FileHelper.Exists(image.LocalPath))
                {
                    // A failed read leaves photoBytes null: the preview keeps live view and no
                    // resolution check runs, but retake is still offered.
                    try { photoBytes = await FileHelper.ReadAllBytesAsync(image.LocalPath, default); } catch { }
                }

                if (photoBytes != null)
                {
                    // A failed JS display does not skip the resolution check below.
                    try { await _js.InvokeVoidAsync("CameraManager.showCapture", photoBytes); } catch { }
                    UpdateZoomResolutionWarning(photoBytes);
                }
            }

            ShowRetakeButton = true;
            var camera = ConnectedCamera;
            _telemetry?.Log("camera_test_shot_result",
                ("camera_type", CameraTypeTag(camera)),
                ("is_dslr", camera?.IsDslr ?? false),
                ("outcome", "completed"));
        }
        catch (Exception)
        {
            var camera = ConnectedCamera;
            _telemetry?.Log("camera_test_shot_result",
                ("camera_type", CameraTypeTag(camera)),
                ("is_dslr", camera?.IsDslr ?? false),
                ("outcome", "error"));
        }
        finally
        {
            // Clears the busy flag even after an exception, since this async void handler surfaces
            // nothing to a caller.
            IsTakingShot = false;
        }
    }

    /// <summary>Clears the last test shot and returns the preview to live view.</summary>
    public void RetakeShot()
    {
        var camera = ConnectedCamera;
        _telemetry?.Log("camera_test_shot_retake",
            ("camera_type", CameraTypeTag(camera)),
            ("is_dslr", camera?.IsDslr ?? false));
        ShowRetakeButton = false;
        ShowCountdownOverlay = false;
        _lastCaptureResult = null;
        OnPropertyChanged(nameof(CanRequestAiSuggestion));
        _ = _js?.InvokeVoidAsync("CameraManager.retake").AsTask();
    }

    /// <summary>Shows the AI analysis error to the user and logs the failed suggestion.</summary>
    private void HandleAiError(DslrAiAnalysisResult r)
    {
        var cameraModel = _captureService?.SelectedCamera?.Id?.Name ?? "DSLR";

        // Insufficient credits opens the paywall, which is not awaited, instead of the error toast
        // below.
        if (r.Error == DslrAiAnalysisError.InsufficientCredits)
        {
            _toast?.Show(_l10n?["AiInsufficientCredits"] ?? "Not enough credits for AI analysis (2 credits needed)", null, ToastType.Warning, 8000);
            _paywallService?.ShowCreditsPaywallAsync();
            _telemetry?.Log("dslr_ai_suggestion_result",
                ("camera_model", cameraModel),
                ("applied_count", 0),
                ("skipped_count", 0),
                ("success", false),
                ("error", r.Error.ToString()));
            return;
        }

        var title = r.Error switch
        {
            DslrAiAnalysisError.Unauthorized => _l10n?["AiUnauthorized"] ?? "AI feature requires subscription",
            DslrAiAnalysisError.ServiceUnavailable => _l10n?["AiServiceUnavailable"] ?? "AI service is currently unavailable",
            DslrAiAnalysisError.UploadTimeout => _l10n?["AiUploadTimeout"] ?? "Image upload timed out — please try again",
            DslrAiAnalysisError.NoCapturedImage => _l10n?["AiNoImage"] ?? "No captured image available",
            _ => _l10n?["AiAnalysisFailed"] ?? "AI analysis failed"
        };
        // The service message, when present, goes on a second line under the localized title.
        var message = string.IsNullOrEmpty(r.ErrorMessage) ? title : title + "\n" + r.ErrorMessage;
        // Unauthorized and ServiceUnavailable show as warnings; every other error shows as an
        // error.
        var toastType = r.Error == DslrAiAnalysisError.Unauthorized || r.Error == DslrAiAnalysisError.ServiceUnavailable
            ? ToastType.Warning
            : ToastType.Error;
        _toast?.Show(message, null, toastType, 10000);
        _telemetry?.Log("dslr_ai_suggestion_result",
            ("camera_model", cameraModel),
            ("applied_count", 0),
            ("skipped_count", 0),
            ("success", false),
            ("error", r.Error.ToString()));
    }

    private async Task PlayCountdownBeepAsync()
    {
        try
        {
            // Sound failures are swallowed so they never interrupt the countdown or capture.
            await _js.InvokeVoidAsync("eval", JsBeep);
        }
        catch { }
    }

    private async Task PlayShutterSoundAsync()
    {
        try
        {
            await _js.InvokeVoidAsync("eval", JsShutter);
        }
        catch { }
    }

    public void SaveCameraSettings()
    {
    }
}
