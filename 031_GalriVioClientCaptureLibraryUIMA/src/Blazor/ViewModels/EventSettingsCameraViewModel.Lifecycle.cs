/*
 * Provides the camera settings view model's warning and notice texts, along with its setup, start,
 * stop and teardown. SetJSRuntime resolves services and subscribes to capture-service, DSLR
 * provider, display and GoPro events, and starts the MJPEG server. Call it first: StartCameraAsync
 * returns at once while _captureService is null. StartCameraAsync and OnSelectedCameraChanged
 * share one sequence: restore adjustments, start live view with fallback, then attach preview and
 * DSLR settings handlers. Cleanup and CleanupOwnedResources detach those handlers, stop the MJPEG
 * server and release the JS object reference.
 */
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Api;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalriVio.Client.CaptureLibrary.Diagnostics;
using System.Threading.Tasks;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;

public partial class EventSettingsCameraViewModel
{
    /// <summary>
    /// Null unless the selected camera implements IDslrAdvancedSettings and reports a non-blank
    /// mode that is a basic-zone mode. The movie-dial check runs first, so a mode that passes both
    /// checks gets no warning.
    /// </summary>
    public string? BasicZoneDialWarning
    {
        get
        {
            var adv = _captureService?.SelectedCamera as IDslrAdvancedSettings;
            var mode = adv?.Mode?.CurrentValue;
            if (string.IsNullOrWhiteSpace(mode))
                return null;

            if (IsMovieDialModeName(mode))
                return null;

            if (!IsBasicZoneModeName(mode))
                return null;

            // The built-in text is used only when _l10n is null or Text returns null; an empty
            // localized string is passed through unchanged.
            var l10n = _l10n?.Text("DslrBasicZoneDialWarning", "Capture") ??
                       "Kamera otomatik modda ({0}). Otomatik modlarda kamera dahili flaşı kendiliğinden açabilir ve kilitlenebilir (Err 05). Mod kadranını M, Av, Tv veya P konumuna alın.";

            try
            {
                // The mode name fills {0}. If a localized text has malformed braces,
                // FormatException is caught and the text is returned unformatted.
                return string.Format(l10n, mode);
            }
            catch (FormatException)
            {
                return l10n;
            }
        }
    }

    private static bool IsBasicZoneModeName(string? mode)
        => DslrModeNames.IsBasicZone(mode);

    private static bool IsMovieDialModeName(string? mode)
        => DslrModeNames.IsMovieDial(mode);

    /// <summary>
    /// Non-null only when CardFallbackActive is exactly true, so non-DSLR cameras and a null flag
    /// both give null.
    /// </summary>
    public string? CardFallbackNotice
    {
        get
        {
            var adv = _captureService?.SelectedCamera as IDslrAdvancedSettings;
            if (adv?.CardFallbackActive != true) return null;

            return _l10n?.Text("DslrCardFallbackNotice", "Capture") ??
                   "Kamera hafıza kartına kaydı reddetti (kart yok, dolu ya da kilitli). " +
                   "Fotoğraflar artık yalnız bilgisayara kaydediliyor. Karta yeniden kaydetmek için " +
                   "kartta yer açın ya da kartı değiştirip kamerayı yeniden bağlayın.";
        }
    }

    /// <summary>
    /// A null or empty block reason means live view is not blocked, and the property returns null.
    /// </summary>
    public string? LiveViewBlockNotice
    {
        get
        {
            var adv = _captureService?.SelectedCamera as IDslrAdvancedSettings;
            var reason = adv?.LiveViewBlockReason;
            return string.IsNullOrEmpty(reason) ? null : LiveViewBlockMessage(reason);
        }
    }

    /// <summary>
    /// Maps a camera reason label to a localization key by exact, case-sensitive match. Several
    /// labels share a key, and any label not listed falls to DslrLiveViewBlocked.
    /// </summary>
    private static string LiveViewBlockMessageKey(string label)
        => label switch
        {
            "LabelDuringInsufficiencyBattery" => "CameraErrorBattery",
            "LabelNoCardInsertedError" => "CameraErrorNoCard",
            "LabelCardProtectedError" or "LabelCardError" => "CameraErrorCardProtect",
            "LabelCardNotFormatted" => "DslrLiveViewCardNotFormatted",
            "LabelNonCPULEnseError" => "CameraErrorNoLens",
            "LabelShoutingInProgress" or "LabelSequenceError"
                or "LabelImageInRAM" or "LabelCommandProcesingError"
                or "LabelFullyPressedButtonError" => "DslrLiveViewBusy",
            "LabelMirrorUpError" or "LabelDuringCleaningMirror" or "LabelMirrorUpError2" => "DslrLiveViewMirror",
            "LabelApertureValueError" or "LabelBulbError" or "LabelTTLError" => "DslrLiveViewModeSetting",
            "LabelOverHeatedError" => "DslrLiveViewOverheated",
            _ => "DslrLiveViewBlocked",
        };

    /// <summary>
    /// Only the generic DslrLiveViewBlocked message embeds the raw reason. Specific keys are
    /// returned as plain text, so their translations need no {0}.
    /// </summary>
    private string LiveViewBlockMessage(string reason)
    {
        var key = LiveViewBlockMessageKey(reason);
        var l10n = _l10n?.Text(key, "Capture");
        // When the lookup is missing or empty, the generic key gets the English template and every
        // other key is shown as its own key string.
        if (string.IsNullOrEmpty(l10n))
            l10n = key == "DslrLiveViewBlocked"
                ? "The camera is refusing live view (reason code: {0}). " +
                  "Check the message on the camera's screen, then select the camera again."
                : key;
        // Example: the unlisted reason "LabelFoo" maps to DslrLiveViewBlocked and, with no
        // translation, yields "...(reason code: LabelFoo)...".
        return key == "DslrLiveViewBlocked" ? string.Format(l10n, reason) : l10n;
    }

    /// <summary>
    /// Walks AdvancedDescriptors in order and returns the first warning found, or null. Read-only
    /// descriptors, those with no choices, and those whose staged-or-current value is empty are
    /// skipped.
    /// </summary>
    public string? HighResolutionWarning
    {
        get
        {
            if (_captureService?.SelectedCamera is not IDslrAdvancedSettings)
                return null;
            foreach (var d in AdvancedDescriptors)
            {
                if (d.IsReadOnly || d.AvailableValues.Count == 0)
                    continue;
                var value = GetStagedOrCurrent(d);
                if (string.IsNullOrEmpty(value))
                    continue;
                // A descriptor counts as an image-size setting if any of its choices contains
                // small, tiny, large or medium. Example: choices [Large, Small] with value Large
                // gives the high-resolution warning, while Small moves on to the next descriptor
                // without the RAW check.
                if (d.AvailableValues.Any(IsResolutionSizeValue))
                {
                    if (IsLowResolutionValue(value))
                        continue;
                    return _l10n?.Text("DslrHighResolutionWarning", "Capture") ??
                        "Yüksek çözünürlük seçili. Büyük dosya boyutu nedeniyle görüntülerin kameradan aktarımı daha uzun sürebilir. " +
                        "Daha hızlı aktarım için düşük çözünürlük (Small) önerilir.";
                }
                // A descriptor counts as a format setting only if its choices include both a RAW
                // and a JPEG entry. Any value containing "raw", such as "RAW+JPEG", triggers the
                // warning.
                if (d.AvailableValues.Any(v => ContainsCI(v, "raw"))
                    && d.AvailableValues.Any(v => ContainsCI(v, "jpeg"))
                    && ContainsCI(value, "raw"))
                {
                    return _l10n?.Text("DslrRawFormatWarning", "Capture") ??
                        "RAW formatı seçili. Büyük dosya boyutu nedeniyle görüntülerin kameradan aktarımı daha uzun sürebilir. " +
                        "Daha hızlı aktarım için JPEG formatı önerilir.";
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Case-insensitive ordinal substring test; null or empty input is false.
    /// </summary>
    private static bool ContainsCI(string? v, string token)
        => !string.IsNullOrEmpty(v) && v.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0;

    private static bool IsResolutionSizeValue(string? v)
        => ContainsCI(v, "small") || ContainsCI(v, "tiny") || ContainsCI(v, "large") || ContainsCI(v, "medium");

    /// <summary>
    /// Substring matching means any value containing small or tiny, for example "Small Fine",
    /// counts as low resolution.
    /// </summary>
    private static bool IsLowResolutionValue(string? v)
        => ContainsCI(v, "small") || ContainsCI(v, "tiny");

    /// <summary>
    /// Non-negative values get an explicit plus sign: 15 gives "+15%", 0 gives "+0%" and -10 gives
    /// "-10%".
    /// </summary>
    public string BrightnessDisplay => $"{(Brightness >= 0 ? "+" : "")}{Brightness}%";
    /// <summary>
    /// Any value other than the three listed, including no rotation, shows as "0°".
    /// </summary>
    public string RotationDisplay => Rotation switch
    {
        CameraRotation.Rotate90 => "90°",
        CameraRotation.Rotate180 => "180°",
        CameraRotation.Rotate270 => "270°",
        _ => "0°"
    };

    public bool IsFlipped => Mirror != PreviewMirrorMode.None;

    public bool IsResultFlipped => _captureService?.SelectedCamera?.IsResultMirror == true;

    /// <summary>
    /// Sums the automatic preview rotation and the user rotation. For example, 90 + 180 = 270 is
    /// portrait, and 180 + 180 = 360 wraps to 0, which is landscape.
    /// </summary>
    public bool IsPortrait => ((_previewRotation + UserRotationDegrees) % 360) is 90 or 270;

    /// <summary>
    /// True only between SetJSRuntime creating the server and CleanupOwnedResources nulling it.
    /// These properties are not observable, so SetJSRuntime raises their change notifications by
    /// hand.
    /// </summary>
    public bool UseMjpegStream => _mjpegServer != null;

    public string? MjpegStreamUrl => _mjpegServer?.StreamUrl;

    public bool UseCanvasPreview => false;
    /// <summary>
    /// Starts empty and is replaced by the DSLR provider's list in SetJSRuntime once a provider is
    /// found.
    /// </summary>
    private IReadOnlyList<string>? _busyDslrNames = Array.Empty<string>();
    [ObservableProperty]
    private List<AvailableCameraGroup>? _availableCameraGroups = [];

    [ObservableProperty]
    private string? _goProStatusText = "Disconnected";

    [ObservableProperty]
    private string? _goProStatusCss = "status-gray";

    [ObservableProperty]
    private List<AvailableCameraItem>? _goProCameras = [];

    private int _testShotZoomEpoch = -1;

    [ObservableProperty]
    private double _countdownDashOffset = 515.22;

    /// <summary>
    /// Keys here compare ordinally and case-sensitively, unlike the two AI collections below, which
    /// ignore case.
    /// </summary>
    private readonly Dictionary<string, string> _stagedDslrChanges = new(StringComparer.Ordinal);
    /// <summary>
    /// Cleared together with _preAiSnapshot whenever the selected camera changes, so an AI revert
    /// never applies to a different camera.
    /// </summary>
    private readonly HashSet<string> _aiStagedKeys = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _preAiSnapshot =
        new(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, CameraSettingSuggestion> _lastAiSuggestions = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Reset to -1 (with _pendingRotationCount reset to 0) each time a new camera is initialized.
    /// </summary>
    private int _pendingRotation = -1;

    /// <summary>
    /// A single-slot semaphore: at most one caller holds it at a time.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);

    /// <summary>
    /// Only stores the dispatcher. Every other service is resolved later in SetJSRuntime, so the
    /// view model does little before that call.
    /// </summary>
    public EventSettingsCameraViewModel(IUiDispatcher uiDispatcher)
    {
        _uiDispatcher = uiDispatcher;
    }

    public void SetJSRuntime(IJSRuntime js)
    {
        _js = js;
        // ??= keeps an existing reference when called again; the reference lives until
        // CleanupOwnedResources disposes it.
        _zoomDragRef ??= DotNetObjectReference.Create(this);

        _captureService = ServiceHelper.GetService<ICaptureService>();
        _imageService = ServiceHelper.GetService<ImageProcessorLocalService>();
        _settingsService = ServiceHelper.GetService<ISettingsService>();
        _l10n = ServiceHelper.GetService<SettingsL10n>();
        _toast = ServiceHelper.GetService<ToastService>();
        _aiService = ServiceHelper.GetService<IDslrAiSuggestionService>();
        _paywallService = ServiceHelper.GetService<GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces.IPaywallService>();
        _telemetry = ServiceHelper.GetService<GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry>();
        _cameraPermissionService = ServiceHelper.GetService<GalriVio.Client.CaptureLibrary.Interfaces.ICameraPermissionService>();

        // Only BusyDslrChanged and CameraTriggeredPhotoReceived are removed before being added, so
        // those two stay single if this runs again; the other events gain one handler per call.
        if (_captureService != null)
        {
            _captureService.DeviceConnectionStatusChanged += OnDeviceConnectionChanged;
            _captureService.SelectedCameraChanged += OnSelectedCameraChanged;
            _captureService.CameraError += OnCaptureServiceCameraError;
            _captureService.ReconnectStateChanged += OnReconnectStateChanged;

            // Picks the first registered ICameraProvider that is a DslrProvider; ??= means the
            // lookup runs once per instance.
            _dslrProvider ??= ServiceHelper.GetService<IEnumerable<CaptureLibrary.Interfaces.ICameraProvider>>()?
                .OfType<GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr.DslrProvider>()
                .FirstOrDefault();
            if (_dslrProvider != null)
            {
                _busyDslrNames = _dslrProvider.BusyDslrNames;
                _dslrProvider.BusyDslrChanged -= OnBusyDslrChanged;
                _dslrProvider.BusyDslrChanged += OnBusyDslrChanged;
            }
            _captureService.CameraSettingsMismatchDetected += OnCameraSettingsMismatchDetected;

            // Any exception from subscribing to display changes is swallowed, so a platform
            // without a usable DeviceDisplay does not abort setup.
            try
            {
                Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfoChanged +=
                    OnDisplayInfoChangedForAutoRotation;
            }
            catch
            {
            }

            _captureService.CameraTriggeredPhotoReceived -= OnCameraTriggeredPhotoForTestShot;
            _captureService.CameraTriggeredPhotoReceived += OnCameraTriggeredPhotoForTestShot;

            // Replays state raised before the page opened: a pending settings mismatch is shown as
            // a restore prompt on the main thread.
            var pendingMismatch = _captureService.PendingSettingsMismatch;
            if (pendingMismatch != null)
            {
                MainThread.BeginInvokeOnMainThread(() => ShowRestoreSettingsPrompt(pendingMismatch));
            }

            // A pending camera error is consumed only when a toast service exists, otherwise it
            // stays pending. It is then routed through the normal error handler wrapped in an
            // InvalidOperationException.
            var pending = _captureService.PendingCameraErrorMessage;
            if (!string.IsNullOrEmpty(pending) && _toast != null)
            {
                _captureService.ConsumePendingCameraError();
                MainThread.BeginInvokeOnMainThread(() => OnCaptureServiceCameraError(this, new InvalidOperationException(pending)));
            }

            _captureService.RequestDslrImageQualityRecheck("kamera sayfası açıldı");
        }

        // A server is created only when none exists, but Start is called on every call of this
        // method.
        if (_mjpegServer == null)
            _mjpegServer = new GalriVio.Client.CaptureLibrary.UI.MAUI.Services.CameraMjpegServer();
        _mjpegServer.Start();

        // Empty string when no camera is selected or it has no id.
        ActiveCameraId = _captureService?.SelectedCamera?.Id?.UniqueId ?? string.Empty;

        GoProStatusText = _l10n?["Disconnected"] ?? "Disconnected";
        _goProService = ServiceHelper.GetService<GalriVio.Client.CaptureLibrary.Interfaces.IGoProConnectionService>();
        if (_goProService != null)
            _goProService.ConnectionInfoChanged += OnGoProConnectionInfoChanged;

        OnPropertyChanged(nameof(UseMjpegStream));
        OnPropertyChanged(nameof(MjpegStreamUrl));
    }

    /// <summary>
    /// Captures the selected camera before teardown, then starts StopLiveViewAsync without awaiting
    /// it. CleanupOwnedResources on its own leaves live view running.
    /// </summary>
    public void Cleanup()
    {
        var toStop = _captureService?.SelectedCamera;
        CleanupOwnedResources();
        if (toStop != null)
            _ = toStop.StopLiveViewAsync();
    }

    public void CleanupOwnedResources()
    {
        // Detaches the preview handler only from the camera selected now.
        if (_captureService?.SelectedCamera != null)
            _captureService.SelectedCamera.PreviewFrameReady -= OnPreviewFrame;

        if (_captureService != null)
        {
            _captureService.DeviceConnectionStatusChanged -= OnDeviceConnectionChanged;
            _captureService.SelectedCameraChanged -= OnSelectedCameraChanged;
            _captureService.CameraError -= OnCaptureServiceCameraError;
            _captureService.ReconnectStateChanged -= OnReconnectStateChanged;
            if (_dslrProvider != null)
                _dslrProvider.BusyDslrChanged -= OnBusyDslrChanged;
            _captureService.CameraSettingsMismatchDetected -= OnCameraSettingsMismatchDetected;
            try
            {
                Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfoChanged -=
                    OnDisplayInfoChangedForAutoRotation;
            }
            catch
            {
            }
            _captureService.CameraTriggeredPhotoReceived -= OnCameraTriggeredPhotoForTestShot;
        }

        if (_goProService != null)
            _goProService.ConnectionInfoChanged -= OnGoProConnectionInfoChanged;

        // The tracked instances are detached, rather than the current selection, because the
        // selection may have changed since they were subscribed.
        if (_subscribedDslr != null)
            _subscribedDslr.SettingsChanged -= OnDslrSettingsChanged;
        _subscribedDslr = null;
        if (_subscribedFormatCamera != null)
            _subscribedFormatCamera.CaptureFormatChanged -= OnCaptureFormatChanged;
        _subscribedFormatCamera = null;

        StopAutoReadDslrTimer();
        AutoReadDslrEnabled = false;
        PreviewOverlayMessage = null;

        // Stopped, disposed and nulled, so the next SetJSRuntime builds a fresh server.
        _mjpegServer?.Stop();
        _mjpegServer?.Dispose();
        _mjpegServer = null;

        StopGoProLogPolling();

        _zoomDragRef?.Dispose();
        _zoomDragRef = null;
    }

    /// <summary>
    /// Cancellation is checked between awaited steps and only skips the remaining steps; steps
    /// already done are not undone.
    /// </summary>
    public async Task StartCameraAsync(CancellationToken ct = default)
    {
        CameraLogHub.Log($"[CameraVM] StartCameraAsync entry, _captureService null? {_captureService == null}");

        if (_captureService == null) return;

        if (_cameraPermissionService != null)
        {
            var dev = _captureService.SelectedCamera?.Id?.DeviceType?.Value;
            // No selected camera, or a Webcam or DesktopEditing device, counts as using the device
            // camera for the permission request; failures from the request are ignored.
            var usingCamera = dev is null or "Webcam" or "DesktopEditing";
            try { await _cameraPermissionService.RequestCameraPermissionAsync(usingCamera, true); } catch { }
            if (ct.IsCancellationRequested) return;
        }

        GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers.CapturePermissions
            .PrimeMicrophone("kamera sekmesinde");

        var cameras = (await _captureService.EnumerateAllAsync()).ToList();

        CameraLogHub.Log($"[CameraVM] EnumerateAllAsync returned {cameras.Count} cameras:");
        foreach (var c in cameras)
            CameraLogHub.Log($"[CameraVM]   - name='{c.Name}', type={c.DeviceType?.Value}, uniqueId='{c.UniqueId}'");

        // With no cameras found, live view, preview and DSLR subscriptions are all skipped.
        if (cameras.Count == 0)
        {
            return;
        }
        if (ct.IsCancellationRequested) return;

        RestoreSavedAdjustments();
        if (ct.IsCancellationRequested) return;

        // Live-view start errors are swallowed so the preview and settings subscriptions below
        // still run.
        try { await _captureService.TryStartLiveViewWithFallbackAsync(); }
        catch { }

        if (ct.IsCancellationRequested) return;

        var camera = _captureService.SelectedCamera;
        if (camera != null)
        {
            // Removing before adding leaves exactly one handler even if OnSelectedCameraChanged
            // already attached it.
            camera.PreviewFrameReady -= OnPreviewFrame;
            camera.PreviewFrameReady += OnPreviewFrame;
        }

        SubscribeAdvancedDslrSettings();
        SubscribeCaptureFormat();
    }

    /// <summary>
    /// Awaits the stop; StopCamera below is the fire-and-forget variant.
    /// </summary>
    public async Task StopCameraAsync()
    {
        if (_captureService?.SelectedCamera != null)
        {
            ResetLiveViewReadiness();
            _captureService.SelectedCamera.PreviewFrameReady -= OnPreviewFrame;
            try { await _captureService.SelectedCamera.StopLiveViewAsync(); }
            catch
            {
            }
        }
    }

    public void StopCamera()
    {
        if (_captureService?.SelectedCamera != null)
        {
            ResetLiveViewReadiness();
            _captureService.SelectedCamera.PreviewFrameReady -= OnPreviewFrame;
            // The lambda reads SelectedCamera again when it runs, so it stops whichever camera is
            // selected then. Any exception, including from a null selection, is swallowed.
            _ = Task.Run(async () =>
            {
                try { await _captureService.SelectedCamera.StopLiveViewAsync(); }
                catch
                {
                }
            });
        }
    }

    /// <summary>
    /// The work is posted to the main thread as an async lambda, and its own try/catch handles
    /// every failure, because nothing awaits it.
    /// </summary>
    private void OnSelectedCameraChanged(object? sender, CaptureDeviceInfo deviceInfo)
    {
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
        try
        {
            if (_captureService?.SelectedCamera == null || deviceInfo is null) return;

            var newId = deviceInfo.UniqueId;

            // AI staging belongs to the previous camera, so it is dropped and CanRevertAi is
            // refreshed.
            if (_preAiSnapshot.Count > 0 || _aiStagedKeys.Count > 0)
            {
                _preAiSnapshot.Clear();
                _aiStagedKeys.Clear();
                OnPropertyChanged(nameof(CanRevertAi));
            }

            var wasReconnect = _wasDisconnected;
            _wasDisconnected = false;

            // Skips setup when the same camera instance was already initialized, unless a
            // disconnect came before this event.
            if (!wasReconnect && ReferenceEquals(_captureService.SelectedCamera, _lastInitializedCamera))
                return;
            _lastInitializedCamera = _captureService.SelectedCamera;

            ActiveCameraId = newId;
            ResetLiveViewReadiness();
            InvalidateZoomResolutionWarning();
            _previewRotation = 0;
            _pendingRotation = -1;
            _pendingRotationCount = 0;

            if (ShowRetakeButton || ShowCountdownOverlay)
            {
                ShowRetakeButton = false;
                ShowCountdownOverlay = false;
            }
            // Clears the retake state and the last preview in the page's JS; JS failures are
            // ignored.
            if (_js != null)
            {
                try { await _js.InvokeVoidAsync("CameraManager.retake"); } catch { }
                try { await _js.InvokeVoidAsync("CameraPoller.clearPreview"); } catch { }
            }

            // Re-reads the selection after the JS awaits. If it became null, the dedup marker is
            // cleared so the next change event initializes again.
            var camera = _captureService.SelectedCamera;
            if (camera == null)
            {
                _lastInitializedCamera = null;
                CameraLogHub.Log("[CameraVM] OnSelectedCameraChanged: camera vanished during JS awaits → skip (dedup reset)");
                _telemetry?.Log("camera_selected_race", ("stage", "selected_changed_awaits"), ("camera_id", newId ?? ""));
                return;
            }

            camera.PreviewFrameReady -= OnPreviewFrame;
            camera.PreviewFrameReady += OnPreviewFrame;
            // Saved adjustments and the JS transform are applied before live view starts, so the
            // first frames already use them.
            RestoreSavedAdjustments();

            UpdateJsTransform();

            try { await _captureService.TryStartLiveViewWithFallbackAsync(); }
            catch { }

            SubscribeAdvancedDslrSettings();
            SubscribeCaptureFormat();

            // These properties derive from the new camera and are not raised automatically.
            OnPropertyChanged(nameof(ConnectedCamera));
            OnPropertyChanged(nameof(HasAdvancedDslrSettings));
            OnPropertyChanged(nameof(AdvancedModeDescriptor));
            OnPropertyChanged(nameof(AdvancedDescriptors));
        }
        catch (Exception ex)
        {
            CameraLogHub.Log($"[CameraVM] OnSelectedCameraChanged threw: {ex.GetType().Name}: {ex.Message}");
            _telemetry?.Log("camera_handler_failed", ("handler", "selected_camera_changed"), ("exception", ex.GetType().Name), ("message", ex.Message ?? ""));
            // Clearing the dedup marker lets a later event for the same camera retry the setup.
            _lastInitializedCamera = null;
        }
        });
    }

    /// <summary>
    /// Detaches from the previously tracked DSLR and attaches to the current one only if it
    /// implements IDslrAdvancedSettings. Repeated calls leave one handler, on the current camera.
    /// </summary>
    private void SubscribeAdvancedDslrSettings()
    {
        if (_subscribedDslr != null)
        {
            _subscribedDslr.SettingsChanged -= OnDslrSettingsChanged;
        }
        _subscribedDslr = _captureService?.SelectedCamera as IDslrAdvancedSettings;
        if (_subscribedDslr != null)
        {
            _subscribedDslr.SettingsChanged += OnDslrSettingsChanged;
        }
    }
}
