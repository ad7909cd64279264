/*
 * Builds the camera settings screen state for a Blazor page: the selected camera, or an offline
 * placeholder from saved settings; capture resolution and Live-View quality choices; zoom; DSLR
 * battery and advanced controls; and AI suggestion state. Most public properties are computed
 * getters that read `_captureService.SelectedCamera` on every access and have no backing field, so
 * the UI refreshes only when their names are raised explicitly. `NotifyCaptureFormatChanged`
 * raises all the format-related names at once. Device and provider events can arrive off the UI
 * thread, so handlers marshal onto the main thread before touching state. Format switches are
 * serialized by the `_captureFormatApplying` flag, and localized templates fall back to English
 * text and to the raw template when formatting fails.
 */
using System;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Api;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.JSInterop;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using SkiaSharp;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels
{
    public partial class EventSettingsCameraViewModel : ObservableObject, IDisposable
    {
        private IJSRuntime _js;
        private ICaptureService _captureService;
        private ImageProcessorLocalService _imageService;
        private ToastService _toast;
        private ISettingsService _settingsService;
        private SettingsL10n _l10n;
        private readonly IUiDispatcher _uiDispatcher;
        private IAppTelemetry? _telemetry;
        private ICameraPermissionService? _cameraPermissionService;
        private CameraMjpegServer? _mjpegServer;
        private EventManagementService? _eventManagementService;
        private int _pushingFrame;
        private int _pushCount;
        private int _pushSkipCount;
        private DslrProvider? _dslrProvider;
        private string? ActiveCameraId;

        private ICaptureDevice? _lastInitializedCamera;
        private bool _wasDisconnected;

        [ObservableProperty]
        private bool _isAddCameraModalOpen;
        private System.Threading.Timer? _goProLogPollTimer;
        private IGoProConnectionService? _goProService;

        [ObservableProperty]
        private bool _isGoProConnecting;

        [ObservableProperty]
        private bool _showGoProReconnect;
        /// <summary>
        /// Disposal does nothing beyond `Cleanup`, so any teardown has to live there to run when
        /// the view model is disposed.
        /// </summary>
        public void Dispose() => Cleanup();
        /// <summary>
        /// A computed property, not a stored field: each read fetches `SelectedCamera` again, so
        /// two reads can see different devices if the selection changes between them.
        /// </summary>
        private ICaptureDevice? _camera => _captureService.SelectedCamera;

        /// <summary>
        /// The device that currently holds the `CaptureFormatChanged` handler.
        /// `SubscribeCaptureFormat` keeps it so it can detach from the old device before attaching
        /// to a new one.
        /// </summary>
        private ICaptureDevice? _subscribedFormatCamera;
        /// <summary>
        /// The last active resolution seen. `OnCaptureFormatChanged` compares against it to decide
        /// whether the zoom resolution warning must be invalidated.
        /// </summary>
        private CaptureResolution _lastActiveCaptureResolution;
        /// <summary>
        /// True while a resolution or Live-View quality switch is being awaited. It makes a second
        /// selection return early, and it locks the combos through `CaptureFormatControlsDisabled`.
        /// </summary>
        private bool _captureFormatApplying;
        private DotNetObjectReference<EventSettingsCameraViewModel>? _zoomDragRef;
        private int _zoomChangeSeq;
        /// <summary>
        /// Null means no low-resolution zoom warning is shown, and `ZoomLowResolutionWarning` then
        /// returns null.
        /// </summary>
        private int? _zoomLowResolutionHeight;
        private int _zoomResolutionEpoch;

        [ObservableProperty]
        private bool _showCountdownOverlay;

        [ObservableProperty]
        private int _countdownValue;

        public const double CountdownRingCircumference = 515.22;

        [ObservableProperty]
        private bool _countdownResetting;

        [ObservableProperty]
        private bool _showFlash;

        [ObservableProperty]
        private bool _showRetakeButton;

        [ObservableProperty]
        private bool _isTakingShot;

        [ObservableProperty]
        private bool _isApplyingDslrSettings;

        private bool _lowBatteryToastShown;
        private IDslrAiSuggestionService? _aiService;
        private IPaywallService? _paywallService;
        /// <summary>
        /// Must be non-null before `CanRequestAiSuggestion` can become true.
        /// </summary>
        private CaptureResultEntity? _lastCaptureResult;

        [ObservableProperty]
        private bool _isAnalyzingWithAi;

        [ObservableProperty]
        private string? _aiProgressMessage;

        [ObservableProperty]
        private string? _lastAiOverallReasoning;

        /// <summary>
        /// `ConnectedCamera` reads this key as a `PickerEntry`: `Value` is the camera's unique id
        /// and `DisplayText` is its name, used while no camera is selected.
        /// </summary>
        const string KeyCameraSelected = "CameraSelected";
        const string KeyCameraPreviewRotation = "CameraPreviewRotation";
        const string KeyCameraPreviewMirror = "CameraPreviewMirror";
        const string KeyCameraSensorRotation = "CameraSensorRotation";

        private IDslrAdvancedSettings? _subscribedDslr;

        private int _previewRotation;
        private int _pendingRotationCount = 0;

        private const int RotationStabilityFrames = 15;

        private int _onPreviewFrameCount;
        private long _lastPreviewFrameTicks;
        private int _pushFrameCallCount;
        private const int DslrPreviewMaxWidth = 960;

        private int _cameraEnumerationInFlight;

        private int _cameraRescanPending;

        private string? _lastCameraErrorCode;
        private DateTime _lastCameraErrorAtUtc = DateTime.MinValue;
        private string? _suppressedCameraErrorCode;
        private int _suppressedCameraErrorCount;

        CancellationTokenSource? _addCameraCts;
        private CancellationTokenSource? _testShotWatchdog;
        private TaskCompletionSource? _testCountdownInterrupt;
        private CameraTriggeredPhoto? _testBodyShot;
        private CancellationTokenSource? _testPrepCts;
        private DateTimeOffset _testShotStartedAt;

        /// <summary>
        /// Reuses one `AudioContext` stored on `window._akAudio` rather than creating one per beep.
        /// It plays an 880 Hz sine whose gain ramps from 0.3 to 0.01 over 0.15 s. The exponential
        /// ramp cannot target zero, hence 0.01.
        /// </summary>
        const string JsBeep =
            "(function(){" +
            "var c=window._akAudio||(window._akAudio=new(window.AudioContext||window.webkitAudioContext));" +
            "var o=c.createOscillator();" +
            "var g=c.createGain();" +
            "o.connect(g);g.connect(c.destination);" +
            "o.frequency.value=880;o.type='sine';" +
            "g.gain.setValueAtTime(0.3,c.currentTime);" +
            "g.gain.exponentialRampToValueAtTime(0.01,c.currentTime+0.15);" +
            "o.start(c.currentTime);o.stop(c.currentTime+0.15);" +
            "})()";

        // Deklanşör sesi: keskin başlangıç + hızla sönen yankı.
        const string JsShutter =
            "(function(){" +
            "var c=window._akAudio||(window._akAudio=new(window.AudioContext||window.webkitAudioContext));" +
            "var n=c.sampleRate*0.12;" +
            "var b=c.createBuffer(1,n,c.sampleRate);" +
            "var d=b.getChannelData(0);" +
            "for(var i=0;i<n;i++){d[i]=(Math.random()*2-1)*Math.pow(1-i/n,3);}" +
            "var s=c.createBufferSource();s.buffer=b;" +
            "var g=c.createGain();g.gain.setValueAtTime(0.5,c.currentTime);" +
            "g.gain.exponentialRampToValueAtTime(0.01,c.currentTime+0.12);" +
            "s.connect(g);g.connect(c.destination);s.start();" +
            "var o=c.createOscillator();var g2=c.createGain();o.connect(g2);g2.connect(c.destination);" +
            "o.frequency.value=1200;o.type='sine';" +
            "g2.gain.setValueAtTime(0.3,c.currentTime);" +
            "g2.gain.exponentialRampToValueAtTime(0.01,c.currentTime+0.06);" +
            "o.start(c.currentTime);o.stop(c.currentTime+0.06);" +
            "})()";

        private bool _lastDslrApplySucceeded;

        private string? _lastDslrSnapshotSig;

        private CameraSettingsMismatch? _pendingMismatch;

        [ObservableProperty]
        private bool _isRestoreSettingsModalOpen;

        [ObservableProperty]
        private bool _isRestoreDiffExpanded;

        [ObservableProperty]
        private bool _autoReadDslrEnabled;

        [ObservableProperty]
        private string? _previewOverlayMessage;

        private Timer? _autoReadDslrTimer;
        private const int AutoReadDslrIntervalMs = 3000;

        /// <summary>
        /// Built fresh on each read. With a selected camera it describes that live device.
        /// Otherwise it returns an offline placeholder made from the saved selection, or null when
        /// there is no capture service or no saved id.
        /// </summary>
        public CameraModel? ConnectedCamera
        {
            get
            {
                if (_camera is not null)
                {
                    // `IsDslr` depends only on the device type string equalling "DSLR". A live
                    // device is never reported as offline or searching.
                    return new CameraModel
                    {
                        Id = _camera?.Id?.UniqueId,
                        Name = _camera?.Id?.Name,
                        Detail = GetCameraDetail(_camera.Id?.DeviceType?.Value ?? string.Empty, _camera.Id?.Name ?? "Unknown", _camera.Id?.UniqueId),
                        Type = _camera?.Id?.DeviceType,
                        IsDefault = false,
                        IsDslr = _camera?.Id?.DeviceType?.Value == "DSLR",
                        IsOffline = false,
                        IsSearching = false
                    };
                }
                // Reached only when no camera is selected.
                if (_captureService is null)
                    return null;

                var savedEntry = _settingsService?.GetValue<PickerEntry>(KeyCameraSelected);
                // A null entry or an empty saved id means there is nothing to show as a
                // placeholder.
                if (string.IsNullOrEmpty(savedEntry?.Value))
                    return null;

                // The match ignores case. For example, saved id "abc" with
                // `ReconnectingTargetUniqueId` "ABC" while reconnecting gives `IsSearching` true
                // and the searching detail text.
                var isReconnecting = _captureService.IsReconnecting
                    && string.Equals(_captureService.ReconnectingTargetUniqueId, savedEntry.Value, StringComparison.OrdinalIgnoreCase);
                // The type is guessed from the display text alone: any name containing "GoPro" in
                // any case is GoPro, and everything else, including a saved DSLR, appears as
                // Webcam with `IsDslr` false.
                var type = !string.IsNullOrEmpty(savedEntry.DisplayText)
                    && savedEntry.DisplayText.Contains("GoPro", StringComparison.OrdinalIgnoreCase)
                        ? CameraType.GoPro
                        : CameraType.Webcam;
                return new CameraModel
                {
                    Id = savedEntry.Value,
                    Name = savedEntry.DisplayText ?? savedEntry.Value,
                    Detail = isReconnecting ? L10n_OfflineSearching(savedEntry.DisplayText) : L10n_OfflineIdle(),
                    Type = type,
                    IsDefault = false,
                    IsDslr = false,
                    IsOffline = true,
                    IsSearching = isReconnecting
                };
            }
        }

        /// <summary>
        /// Reports "busy in another app" only when some busy DSLR name appears inside the saved
        /// name, and then lists all busy names. For example, busy ["EOS R6"] with saved "Canon EOS
        /// R6" gives "EOS R6 is in use by another application". A localized template with a broken
        /// placeholder is returned unformatted.
        /// </summary>
        private string L10n_OfflineSearching(string? savedName = null)
        {
            var busy = _busyDslrNames;
            if (busy.Count > 0 && !string.IsNullOrEmpty(savedName) && busy.Any(n => savedName.Contains(n, StringComparison.OrdinalIgnoreCase)))
            {
                var template = _l10n?["CameraOfflineBusyOtherApp"] ?? "{0} is in use by another application";
                try
                {
                    return string.Format(template, string.Join(", ", busy));
                }
                catch (FormatException)
                {
                    return template;
                }
            }
            return _l10n?["CameraOfflineSearching"] ?? "Searching for camera...";
        }

        /// <summary>
        /// The provider event may fire off the UI thread, so the busy-name snapshot and
        /// notifications are marshalled. The camera list is rebuilt only while the add-camera modal
        /// is open.
        /// </summary>
        private void OnBusyDslrChanged(object? sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _busyDslrNames = _dslrProvider?.BusyDslrNames ?? Array.Empty<string>();
                OnPropertyChanged(nameof(ConnectedCamera));
                if (IsAddCameraModalOpen)
                {
                    // Passes a copy, so `WithBusyDslrNote` mutates a new list instead of the
                    // collection the UI currently holds.
                    AvailableCameraGroups = WithBusyDslrNote(AvailableCameraGroups.ToList());
                }
            });
        }

        /// <summary>
        /// Finds the USB group by its localized title, so the title must match the one used when
        /// the groups were built. The list is mutated in place and returned. With no busy DSLR, the
        /// note is cleared; with any, the note is set, or a new empty USB group carrying it is
        /// inserted.
        /// </summary>
        private List<AvailableCameraGroup> WithBusyDslrNote(List<AvailableCameraGroup> groups)
        {
            var usbTitle = _l10n?["UsbCameras"] ?? "USB Cameras";
            var idx = groups.FindIndex(g => g.Title == usbTitle);
            if (_busyDslrNames.Count == 0)
            {
                // An empty USB group has nothing left to show once the note is gone, so it is
                // dropped rather than just cleared.
                if (idx >= 0 && groups[idx].Items.Count == 0)
                    groups.RemoveAt(idx);
                else if (idx >= 0 && groups[idx].Note is not null)
                    groups[idx] = groups[idx] with { Note = null };
                return groups;
            }

            var template = _l10n?.Text("DslrBusyOtherAppNote", "Capture")
                ?? "{0} was found, but another application is using it (for example EOS Utility or another booth app). Close that application; this list updates by itself.";
            string text;
            try
            {
                text = string.Format(template, string.Join(", ", _busyDslrNames));
            }
            catch (FormatException)
            {
                text = template;
            }

            if (idx >= 0)
                groups[idx] = groups[idx] with { Note = text };
            else
                groups.Insert(Math.Min(1, groups.Count), new AvailableCameraGroup(usbTitle, new List<AvailableCameraItem>(), text));
            return groups;
        }
        private string L10n_OfflineIdle() => _l10n?["CameraOffline"] ?? "Offline";

        /// <summary>En çok son 6 GoPro log satırı (yabancı İngilizce yönlendirmeler yerelleştirilir)</summary>
        public IReadOnlyList<string> RecentGoProLogs
        {
            get
            {
                // Fetches 24 raw lines and formats them, then keeps only the last 6. For example,
                // 9 formatted lines skip 3. With no localization service, nothing is shown even if
                // logs exist.
                var raw = _goProService?.GetRecentLogs(24) ?? Array.Empty<string>();
                if (raw.Count == 0 || _l10n is null)
                    return Array.Empty<string>();
                var lines = GoProFriendlyLogFormatter.Format(raw, _l10n);
                return lines.Count <= 6 ? lines : lines.Skip(lines.Count - 6).ToList();
            }
        }

        private CameraRotation Rotation => _captureService?.SelectedCamera?.Rotation ?? default;
        private PreviewMirrorMode Mirror => _captureService?.SelectedCamera?.PreviewMirror ?? default;
        public int Brightness
        {
            // Reads 0 without a capture service. The setter is ignored when no camera is selected.
            get => _captureService?.GetSelectedCameraBrightness() ?? 0;
            set
            {
                if (_captureService?.SelectedCamera is ICaptureDevice device)
                    device.SetPreviewBrightness(value);
            }
        }

        /// <summary>
        /// DSLR photo capture format dropdown is only shown if camera has supported capture resolutions
        /// </summary>
        public bool ShowCaptureResolution
        {
            get
            {
                return (_captureService?.SelectedCamera?.SupportedCaptureResolutions.Count ?? 0) > 0;
            }
        }

        public IReadOnlyList<(string Value, string Label)> CaptureResolutionOptions
        {
            get
            {
                // "auto" is always the first option. Device values come from
                // `CaptureResolutionMath.ToValue`, so they round-trip through
                // `CaptureResolutionMath.Parse` when a selection comes back.
                var items = new List<(string Value, string Label)>
                {
                    ("auto",
                     _l10n?.Text("CaptureResolutionAuto", "Capture") ?? "Automatic")
                };

                if (_captureService?.SelectedCamera is ICaptureDevice device)
                {
                    items.AddRange(device.SupportedCaptureResolutions.Select(r =>
                        (CaptureResolutionMath.ToValue(r), CaptureResolutionMath.Label(r))));
                }
                return items;
            }
        }

        public string SelectedCaptureResolutionValue =>
            CaptureResolutionMath.ToValue(_captureService?.SelectedCamera?.CaptureResolution ?? CaptureResolution.Auto);

        /// <summary>
        /// Active capture format (reported after shutter), e.g. "Currently: 9504 × 6336";
        /// NULL while it's Automatic or not yet reported.
        /// </summary>
        public string? CaptureResolutionCurrentText
        {
            get
            {
                // Formatted with the invariant culture, so 9504×6336 always reads "9504 × 6336"
                // whatever the UI culture.
                var active = _captureService?.SelectedCamera?.ActiveCaptureResolution ?? CaptureResolution.Auto;
                if (active.IsAuto) return null;
                var dims = string.Create(CultureInfo.InvariantCulture, $"{active.Width} × {active.Height}");
                var template = _l10n?.Text("CaptureResolutionCurrent", "Capture") ?? "Currently: {0}";
                try
                {
                    return string.Format(template, dims);
                }
                catch (FormatException)
                {
                    return template;
                }
            }
        }

        /// <summary>
        /// Camera rejected the format we asked for (see last shot log) -> camera-chosen fallback is being used.
        /// </summary>
        public bool CaptureResolutionRejected =>
            _captureService?.SelectedCamera?.CaptureResolutionRejected == true;

        /// <summary>High capture format warning (large file size, camera preview may slow).</summary>
        public bool ShowCaptureResolutionHighWarning =>
            CaptureResolutionMath.IsHighResolution(
                _captureService?.SelectedCamera?.CaptureResolution ?? CaptureResolution.Auto);

        /// <summary>Chosen format only applies to video files while a camera backend has no Live-View stream.</summary>
        public bool ShowCaptureResolutionVideoNote =>
            _captureService?.SelectedCamera is { CaptureResolution.IsAuto: false } device
            && !device.CaptureResolutionAppliesToVideo;

        // Live-View quality mirrors the resolution combo; hidden when the device
        // reports no managed latency tiers (webcam, GoPro, unknown).
        public bool ShowLiveViewQuality => _captureService?.SelectedCamera?.SupportedLiveViewQualities.Count >= 2;

        /// <summary>
        /// Each value is the enum name, which `OnLiveViewQualitySelectedAsync` parses back. Labels
        /// use the key "LiveViewQuality" plus that name, or the bare name without localization. The
        /// list is empty when no camera is selected.
        /// </summary>
        public IReadOnlyList<(string Value, string Label)> LiveViewQualityOptions =>
            _captureService?.SelectedCamera?.SupportedLiveViewQualities
                .Select(q => (q.ToString(), _l10n?.Text("LiveViewQuality" + q, "Capture") ?? q.ToString()))
                .ToList() ?? new List<(string, string)>();

        public string SelectedLiveViewQualityValue
        {
            get
            {
                // Falls back to Normal when there is no device, or when the device's current
                // quality is not one of its supported tiers.
                var device = _captureService?.SelectedCamera;
                if (device is null)
                    return LiveViewQuality.Normal.ToString();
                // A device that reports a LiveView quality but no managed preview
                // choices must not surface that quality as its own selection.
                return device.SupportedLiveViewQualities.Contains(device.LiveViewQuality)
                    ? device.LiveViewQuality.ToString()
                    : LiveViewQuality.Normal.ToString();
            }
        }

        /// <summary>Combos stay locked while a shot or an SDK switch is in flight.</summary>
        public bool CaptureFormatControlsDisabled => IsTakingShot || _captureFormatApplying;

        /// <summary>
        /// A selection made while a switch is in flight is dropped, not queued. The flag is set and
        /// announced before the await so the combos lock, and `finally` releases it even after an
        /// SDK failure.
        /// </summary>
        public async Task OnCaptureResolutionSelectedAsync(string value)
        {
            if (_captureService?.SelectedCamera is not ICaptureDevice device || _captureFormatApplying)
                return;
            SetCaptureFormatApplying(true);
            try
            {
                await device.SetCaptureResolutionAsync(CaptureResolutionMath.Parse(value));
            }
            catch (Exception ex)
            {
                // Fire-and-forget from Blazor: never let a failed SDK switch leak as an unhandled crash.
                Trace.WriteLine($"[CAM-RES] seçim uygulanamadı {ex.GetType().Name}: {ex.Message}");
            }
            finally
            {
                SetCaptureFormatApplying(false);
            }
        }

        public async Task OnLiveViewQualitySelectedAsync(string value)
        {
            // Text that does not parse as a `LiveViewQuality` is ignored silently, with no flag
            // change.
            if (_captureService?.SelectedCamera is not ICaptureDevice device
                || _captureFormatApplying
                || !Enum.TryParse<LiveViewQuality>(value, out var quality))
                return;
            SetCaptureFormatApplying(true);
            try
            {
                await device.SetLiveViewQualityAsync(quality);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[CAM-LV] seçim uygulanamadı {ex.GetType().Name}: {ex.Message}");
            }
            finally
            {
                SetCaptureFormatApplying(false);
            }
        }

        /// <summary>
        /// Every flag change re-raises the whole format property set, including the disabled state
        /// of the combos.
        /// </summary>
        private void SetCaptureFormatApplying(bool applying)
        {
            _captureFormatApplying = applying;
            NotifyCaptureFormatChanged();
        }

        /// <summary>
        /// Call this whenever the selected camera changes. Detaching first keeps a reselected
        /// device from collecting duplicate handlers. The active resolution is snapshotted as the
        /// baseline for change detection, and no handler is attached when no camera is selected.
        /// </summary>
        private void SubscribeCaptureFormat()
        {
            if (_subscribedFormatCamera is not null)
                _subscribedFormatCamera.CaptureFormatChanged -= OnCaptureFormatChanged;

            _subscribedFormatCamera = _captureService?.SelectedCamera;
            _lastActiveCaptureResolution = _subscribedFormatCamera?.ActiveCaptureResolution
                                           ?? CaptureResolution.Auto;
            if (_subscribedFormatCamera is not null)
                _subscribedFormatCamera.CaptureFormatChanged += OnCaptureFormatChanged;
            NotifyCaptureFormatChanged();
        }

        /// <summary>
        /// Marshals to the main thread because the device may raise the event from its own thread.
        /// A sender that is not an `ICaptureDevice` counts as Auto. The zoom warning is invalidated
        /// only when the active resolution really changed, but notifications are always raised.
        /// </summary>
        private void OnCaptureFormatChanged(object? sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var active = (sender as ICaptureDevice)?.ActiveCaptureResolution
                             ?? CaptureResolution.Auto;
                if (active != _lastActiveCaptureResolution)
                {
                    _lastActiveCaptureResolution = active;
                    InvalidateZoomResolutionWarning();
                }
                NotifyCaptureFormatChanged();
            });
        }

        /// <summary>
        /// These getters have no backing fields, so bindings refresh only when these names are
        /// raised. Any new computed format property has to be added to this list.
        /// </summary>
        private void NotifyCaptureFormatChanged()
        {
            OnPropertyChanged(nameof(ShowCaptureResolution));
            OnPropertyChanged(nameof(CaptureResolutionOptions));
            OnPropertyChanged(nameof(SelectedCaptureResolutionValue));
            OnPropertyChanged(nameof(CaptureResolutionCurrentText));
            OnPropertyChanged(nameof(CaptureResolutionRejected));
            OnPropertyChanged(nameof(ShowCaptureResolutionHighWarning));
            OnPropertyChanged(nameof(ShowCaptureResolutionVideoNote));
            OnPropertyChanged(nameof(ShowLiveViewQuality));
            OnPropertyChanged(nameof(LiveViewQualityOptions));
            OnPropertyChanged(nameof(SelectedLiveViewQualityValue));
            OnPropertyChanged(nameof(CaptureFormatControlsDisabled));
        }

        public bool SupportsDigitalZoom => _captureService?.SelectedCamera?.SupportsDigitalZoom == true;

        public double ZoomLevel => PreviewTransformJs.CameraZoom(_captureService?.SelectedCamera).Zoom;

        /// <summary>
        /// Always uses a dot as the decimal point, for example a zoom of 2.5 displays "2.5x".
        /// </summary>
        public string ZoomDisplay => ZoomLevel.ToString("0.0", CultureInfo.InvariantCulture) + "x";

        /// <summary>
        /// Warning shown next to the zoom slider when considerably zoomed with a low resolution.
        /// </summary>
        public string? ZoomLowResolutionWarning
        {
            get
            {
                if (_zoomLowResolutionHeight is not int height)
                    return null;
                var template = _l10n?.Text("DigitalZoomLowResolution", "Capture")
                    ?? "At this zoom the photo is {0} px tall. Reduce the zoom for sharper prints.";
                try
                {
                    // For example, height 720 gives "At this zoom the photo is 720 px tall. Reduce
                    // the zoom for sharper prints."
                    return string.Format(template, height);
                }
                catch (FormatException)
                {
                    return template;
                }
            }
        }

        /// <summary>
        /// Countdown ring color from the "Countdown" color settings (Color1).
        /// </summary>
        public string CountdownColor => LoadColorEntry("UIColorsCountdown")?.Color1 ?? "#F472B6";

        private GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry? LoadColorEntry(string key)
        {
            try
            {
                // Any exception from the settings read is swallowed and turned into null, so a
                // stored value that cannot be read yields the default color.
                return _settingsService?.GetValue<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry>(key);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// True when there is at least one applied AI suggestion that can be rolled back.
        /// </summary>
        public bool CanRevertAi
            => _preAiSnapshot.Count > 0 && !IsApplyingDslrSettings && !IsAnalyzingWithAi;

        /// <summary>
        /// Show the Exposure &amp; Lighting card only for cameras that expose advanced DSLR controls.
        /// </summary>
        public bool HasAdvancedDslrSettings
            => (_captureService?.SelectedCamera as IDslrAdvancedSettings)?.HasAnyCapability == true;

        public DslrSettingDescriptor? AdvancedModeDescriptor
            => (_captureService?.SelectedCamera as IDslrAdvancedSettings)?.Mode;

        public int? DslrBatteryLevel
            => (_captureService?.SelectedCamera as IDslrAdvancedSettings)?.BatteryLevel;

        public bool IsDslrBatteryLow
        {
            get
            {
                var level = DslrBatteryLevel;
                // Only levels 1 to 19 count as low; 0 and 20 or above do not.
                return level.HasValue && level.Value > 0 && level.Value < 20;
            }
        }

        public string DslrPowerSourceTag
        {
            get
            {
                var advanced = _captureService?.SelectedCamera as IDslrAdvancedSettings;
                // Returns "n-a" when the camera lacks advanced DSLR settings, and "unknown" for
                // any power source other than battery or AC adapter.
                if (advanced is null) return "n-a";
                return advanced.PowerSource switch
                {
                    CameraPowerSource.Battery => "battery",
                    CameraPowerSource.AcAdapter => "ac",
                    _ => "unknown"
                };
            }
        }

        /// <summary>
        /// Show the AI reasoning panel only when there's actually some content to display.
        /// </summary>
        public bool HasAiReasoning
            => !string.IsNullOrEmpty(LastAiOverallReasoning) || _lastAiSuggestions.Count > 0;

        /// <summary>
        /// Lookup helper for the Blazor template - returns the AI suggestion (with its reasoning)
        /// made for the given descriptor's underlying DSLR property key, or null when the AI had
        /// nothing to say about it.
        /// </summary>
        public CameraSettingSuggestion? GetAiSuggestionFor(string descriptorKey)
            => _lastAiSuggestions.TryGetValue(descriptorKey, out var s) ? s : null;

        /// <summary>
        /// Dismisses the AI reasoning panel without touching the settings themselves.
        /// </summary>
        public void DismissAiReasoning()
        {
            // Logged before clearing, so the event records the staged-change count at dismissal.
            // Staged changes themselves are left untouched. The camera name is an empty string
            // when unknown.
            _telemetry?.Log("dslr_ai_reasoning_dismissed", new (string, object)[]
            {
                ("camera_model", _captureService?.SelectedCamera?.Id?.Name ?? ""),
                ("staged_count", _stagedDslrChanges.Count)
            });
            LastAiOverallReasoning = null;
            _lastAiSuggestions.Clear();
            OnPropertyChanged(nameof(HasAiReasoning));
            // Raised so the template re-reads the descriptors, and `GetAiSuggestionFor` now
            // returns null for every key.
            OnPropertyChanged(nameof(AdvancedDescriptors));
        }

        /// <summary>
        /// Show "Get AI suggestion" only after a capture has landed on the result screen and
        /// all async DSLR/AI work is idle.
        /// </summary>
        public bool CanRequestAiSuggestion
            => ShowRetakeButton
            && _lastCaptureResult is not null
            && HasAdvancedDslrSettings
            && !IsAnalyzingWithAi
            && !IsApplyingDslrSettings;

        /// <summary>
        /// Builds a new list on every read in a fixed order: ISO, shutter, aperture, white balance,
        /// exposure compensation, focus, quality, metering, then every advanced property.
        /// `FillEnumDescriptorFromDslrIfNeeded` decides whether each standard descriptor is
        /// included. A camera without advanced DSLR settings gets an empty list.
        /// </summary>
        public List<DslrSettingDescriptor> AdvancedDescriptors
        {
            get
            {
                var dslr = _captureService?.SelectedCamera as IDslrAdvancedSettings;
                if (dslr is null)
                    return new List<DslrSettingDescriptor>();

                var list = new List<DslrSettingDescriptor>();
                FillEnumDescriptorFromDslrIfNeeded(dslr.Iso, list);
                FillEnumDescriptorFromDslrIfNeeded(dslr.ShutterSpeed, list);
                FillEnumDescriptorFromDslrIfNeeded(dslr.Aperture, list);
                FillEnumDescriptorFromDslrIfNeeded(dslr.WhiteBalance, list);
                FillEnumDescriptorFromDslrIfNeeded(dslr.ExposureCompensation, list);
                FillEnumDescriptorFromDslrIfNeeded(dslr.FocusMode, list);
                FillEnumDescriptorFromDslrIfNeeded(dslr.ImageQuality, list);
                FillEnumDescriptorFromDslrIfNeeded(dslr.MeteringMode, list);
                foreach (var property in dslr.AdvancedProperties)
                    list.Add(property);
                return list;
            }
        }
    }
}
