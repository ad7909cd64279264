/*
 * Backs the capture-screen design page: it loads the saved capture layout, size, opacity, flash
 * and camera-prompt settings into fields and position models, writes each user change back through
 * Save, and raises property-change notifications so the Blazor view re-reads its values. Bindable
 * getters for colors and styles read the settings service on every access, so re-raising
 * notifications is enough to refresh them. An optional preview camera comes from the service
 * locator, and its events are forwarded to the view. A subscription to the settings service's
 * AnyValueChanged event keeps the background, logo, colors, background opacity and flash flag in
 * step with edits made elsewhere, and Dispose removes it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen
{
    public class ScreenSettingsCaptureViewModel : SettingsViewModelBase
    {
        private readonly ISettingsService _settingsService;
        private readonly FileTypeMauiMapper _fileTypeMapper;
        private readonly BlazorMediaHelperService _mediaServer;
        private readonly BlazorUserDialogService _userDialogs;
        private readonly SettingsL10n _l10n;
        private readonly IAppTelemetry _telemetry;
        private readonly IScreenPreviewCamera _preview;
        /// <summary>
        /// Relays the preview camera's first-frame event to the view. It is wired in the
        /// constructor only when a preview camera is resolved.
        /// </summary>
        public event Action FirstFrameReceived;

        public ScreenSettingsCaptureViewModel(
            ISettingsService settingsService,
            FileTypeMauiMapper fileTypeMapper,
            BlazorMediaHelperService mediaServer,
            BlazorUserDialogService userDialogs,
            SettingsL10n l10n,
            IAppTelemetry telemetry)
            : base(settingsService)
        {
            _settingsService = settingsService;
            _fileTypeMapper  = fileTypeMapper;
            _mediaServer     = mediaServer;
            _userDialogs     = userDialogs;
            _l10n            = l10n;
            _telemetry       = telemetry;
            _settingsService.AnyValueChanged += OnSettingChanged;
            // Resolved through the service locator rather than injected, so it may be null. Every
            // use below is null-guarded, and without a preview the camera getters fall back to 0,
            // false or null.
            _preview = ServiceHelper.GetService<IScreenPreviewCamera>();
            if (_preview != null)
            {
                _preview.CameraChanged += OnSelectedCameraChanged;
                _preview.FirstFrameReceived += () => FirstFrameReceived?.Invoke();
            }
        }

        /// <summary>
        /// Rotation and orientation of the active preview camera. These defaults apply when no
        /// preview service is available.
        /// </summary>
        public int  CameraRotationDegrees => _preview?.RotationDegrees ?? 0;
        public bool IsCameraPortrait      => _preview?.IsPortrait      ?? false;

        private void OnSelectedCameraChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CameraRotationDegrees));
            OnPropertyChanged(nameof(IsCameraPortrait));
            // An empty property name is the INotifyPropertyChanged convention for "all properties
            // changed", so every binding refreshes after a camera switch.
            OnPropertyChanged(string.Empty);
        }

        public bool   UseMjpegStream   => _preview?.UseMjpegStream   ?? false;
        public string MjpegStreamUrl   => _preview?.MjpegStreamUrl;
        public bool   UseCanvasPreview => _preview?.UseCanvasPreview ?? false;

        /// <summary>
        /// Hands the JS runtime to the preview, then re-raises the MJPEG properties so bindings
        /// read them again once the runtime is attached.
        /// </summary>
        public void SetJSRuntime(Microsoft.JSInterop.IJSRuntime js)
        {
            _preview?.AttachJs(js);
            OnPropertyChanged(nameof(UseMjpegStream));
            OnPropertyChanged(nameof(MjpegStreamUrl));
        }
        /// <summary>
        /// Returns an already completed task when there is no preview, so callers can always await
        /// it.
        /// </summary>
        public Task StartCameraPreviewAsync(CancellationToken ct = default)
            => _preview?.StartAsync(ct) ?? Task.CompletedTask;
        public void StopCameraPreview()
        {
            _preview?.Stop();
        }
        public void CleanupOwnedResources()
        {
            _preview?.ReleaseSubscription();
        }
        public Task ApplySavedBrightnessAsync()
            => _preview?.ApplySavedBrightnessAsync() ?? Task.CompletedTask;

        /// <summary>
        /// The base class's reload hook is routed to the same full load used at startup.
        /// </summary>
        protected override void ReloadSettings() => LoadSettings();
        public void LoadSettings()
        {
            try
            {
                // Each value falls back to its default when the key is missing. A position index
                // of -1 means the element is hidden.
                PreviewPos.ActiveIndex  = _settingsService.GetValue<int?>("CapturePvPos")               ?? 4;
                _pvSize                 = _settingsService.GetValue<string>("CapturePvSize")             ?? "Large";
                _pvFillMode             = _settingsService.GetValue<string>("CapturePvFillMode")         ?? "Fit";
                _pvEnabled              = _settingsService.GetValue<bool?>("CapturePvEnabled")           ?? true;
                _cameraPosition         = _settingsService.GetValue<string>("CameraPosition")            ?? "Up";
                _capturePromptEnabled   = _settingsService.GetValue<bool?>("DslrCapturePromptEnabled")   ?? true;
                // This relies on _pvFillMode being read on the line above. A hidden preview
                // position is only valid in fullscreen mode, so any other mode has its position
                // repaired to 4 and saved.
                if (PreviewPos.ActiveIndex < 0 && _pvFillMode != "Fullscreen") { PreviewPos.ActiveIndex = 4; Save("CapturePvPos", 4); }
                CountdownPos.ActiveIndex= _settingsService.GetValue<int?>("CaptureCountdownPos")         ?? 4;
                _countdownSize          = _settingsService.GetValue<string>("CaptureCountdownSize")      ?? "Large";
                ThumbPos.ActiveIndex    = _settingsService.GetValue<int?>("CaptureThumbPos")             ?? 8;
                _thumbSize              = _settingsService.GetValue<string>("CaptureThumbSize")          ?? "Medium";
                LogoPos.ActiveIndex     = _settingsService.GetValue<int?>("CaptureLogoPos")              ?? -1;
                _logoSize               = _settingsService.GetValue<string>("CaptureLogoSize")           ?? "Medium";
                DashIconPos.ActiveIndex = _settingsService.GetValue<int?>("CaptureDashPos")              ?? 7;
                _dashOpacity            = _settingsService.GetValue<string>("CaptureDashOpacity")        ?? "100";
                CancelPos.ActiveIndex   = _settingsService.GetValue<int?>("CaptureCancelPos")            ?? 2;
                // Three-level fallback: the capture-specific override first, then the global UI
                // background opacity, then 20.
                _bgOpacity              = _settingsService.GetValue<int?>("CaptureBgOpacity")            ?? _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
                _livePreviewOpacity     = _settingsService.GetValue<int?>("CaptureLivePreviewOpacity")   ?? 100;
                _flashEnabled           = _settingsService.GetValue<bool?>("FlashEffectEnabled")         ?? false;
                _flashThickness         = _settingsService.GetValue<int?>("FlashEffectThickness")        ?? 41;
                _flashColor             = _settingsService.GetValue<string>("FlashEffectColor")          ?? "#FFFFFF";
                // Media previews are resolved after the fields are set. One notification for all
                // properties follows, because most fields above are assigned directly and raise
                // nothing.
                LoadBackgroundPreview();
                LoadLogoPreview();
                OnPropertyChanged(string.Empty);
            }
            catch { }
        }

        /// <summary>
        /// Initial indices used until LoadSettings runs. LoadSettings supplies its own defaults,
        /// which for the logo is -1 rather than the 1 used here.
        /// </summary>
        public WelcomePositionModel PreviewPos   { get; } = new WelcomePositionModel(4);
        private string _pvSize            = "Large";
        private string _pvFillMode        = "Fit";
        private string _cameraPosition    = "Up";
        private bool   _capturePromptEnabled = true;
        private bool   _pvEnabled            = true;
        public WelcomePositionModel CountdownPos { get; } = new WelcomePositionModel(4);
        private string _countdownSize     = "Large";
        public WelcomePositionModel ThumbPos     { get; } = new WelcomePositionModel(8);
        private string _thumbSize         = "Medium";
        public WelcomePositionModel LogoPos      { get; } = new WelcomePositionModel(1);
        private string _logoSize          = "Medium";
        public WelcomePositionModel DashIconPos  { get; } = new WelcomePositionModel(7);
        private string _dashOpacity       = "100";
        public WelcomePositionModel CancelPos    { get; } = new WelcomePositionModel(2);
        private int    _bgOpacity         = 20;
        private int    _livePreviewOpacity= 100;
        private string _logoMediaSrc      = "";
        private bool   _logoEnabled       = true;
        private bool             _flashEnabled   = false;
        private int              _flashThickness = 41;
        private string           _flashColor     = "#FFFFFF";
        /// <summary>
        /// Starts from the sample background until LoadBackgroundPreview resolves the saved one.
        /// </summary>
        private string           _backgroundMediaSrc = BoothBackgroundDefaults.Sample;
        private bool             _isBackgroundVideo;

        public string LogoMediaSrc { get => _logoMediaSrc; private set => SetProperty(ref _logoMediaSrc, value); }
        public bool   HasLogo      => !string.IsNullOrEmpty(LogoMediaSrc);
        public bool   LogoEnabled  { get => _logoEnabled; private set => SetProperty(ref _logoEnabled, value); }

        public void LoadLogoPreview()
        {
            try
            {
                var entry = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
                // The logo counts as enabled only when an entry exists and is toggled. This flag
                // is set even when no usable file is found below.
                LogoEnabled = entry != null && entry.IsToggled;
                // A negative LocalId marks "no file selected". The same marker is written by the
                // capture reset for the background entry.
                if (entry == null || entry.LocalId < 0)
                { LogoMediaSrc = ""; OnPropertyChanged(nameof(HasLogo)); return; }
                var processor = _fileTypeMapper.GetFileProcessorService(entry.Type);
                var file      = processor?.GetFile(entry.LocalId);
                if (file == null)
                { LogoMediaSrc = ""; OnPropertyChanged(nameof(HasLogo)); return; }
                if (!FileManagementLibrary.Helpers.FileHelper.Exists(file.LocalPath))
                { LogoMediaSrc = ""; OnPropertyChanged(nameof(HasLogo)); return; }
                // When the file has no MIME type, PNG is assumed. The media server returns the
                // source URL the view binds to, registered under a fixed name for the capture
                // screen.
                string mime   = file.MimeType ?? "image/png";
                LogoMediaSrc  = _mediaServer.RegisterFile("logo_capture", file.LocalPath, mime);
                OnPropertyChanged(nameof(HasLogo));
            }
            catch { LogoMediaSrc = ""; OnPropertyChanged(nameof(HasLogo)); }
        }

        public string PreviewContainerStyle => BuildPreviewContainerStyle();
        public string PreviewPrimaryColor   => BuildColorCss("UIColorsPrimary",   "#B692F6");
        /// <summary>
        /// These getters use only Color1 and ignore any gradient set on the entry.
        /// </summary>
        public string PreviewSecondaryColor => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";
        public string PreviewPrimaryColor1  => LoadColorEntry("UIColorsPrimary")?.Color1    ?? "#B692F6";
        public string PreviewCountdownColor => LoadColorEntry("UIColorsCountdown")?.Color1  ?? "#F472B6";
        public string PreviewBtnStyle       => BuildPreviewBtnStyle();

        private ColorSettingEntry LoadColorEntry(string key)
        {
            try { return _settingsService.GetValue<ColorSettingEntry>(key); } catch { return null; }
        }
        /// <summary>
        /// Solid fills return Color1. Gradients use Color2, then fallback2, then fallback as the
        /// second stop. Example: a linear entry with Color1 "#112233" and no Color2, called with
        /// fallback "#B692F6" and no fallback2, gives "linear-gradient(135deg, #112233, #B692F6)".
        /// </summary>
        private string BuildColorCss(string key, string fallback, string fallback2 = null)
        {
            var e = LoadColorEntry(key); if (e == null) return fallback;
            if (e.FillType == ColorFillType.Solid) return e.Color1 ?? fallback;
            string c2 = e.Color2 ?? fallback2 ?? fallback;
            return e.GradientType == ColorGradientType.Radial
                ? $"radial-gradient(circle, {e.Color1 ?? fallback}, {c2})"
                : $"linear-gradient(135deg, {e.Color1 ?? fallback}, {c2})";
        }
        /// <summary>
        /// With no background entry, the default radial gradient is used. A linear gradient here
        /// has no angle, so CSS draws it top to bottom.
        /// </summary>
        private string BuildPreviewContainerStyle()
        {
            var bg = LoadColorEntry("UIColorsBackground");
            string bgCss = bg == null ? "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)"
                : bg.FillType == ColorFillType.Solid ? (bg.Color1 ?? "#3E1C96")
                : bg.GradientType == ColorGradientType.Radial
                    ? $"radial-gradient(circle, {bg.Color1 ?? "#3E1C96"}, {bg.Color2 ?? "#0C0A1D"})"
                    : $"linear-gradient({bg.Color1 ?? "#3E1C96"}, {bg.Color2 ?? "#0C0A1D"})";
            return $"background: {bgCss};";
        }
        private string BuildPreviewBtnStyle()
        {
            var bgE = LoadColorEntry("UIColorsButtonBG");
            string textColor = LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";
            if (bgE == null) return $"background: #9E77ED; color: {textColor};";
            // Any fill other than solid is drawn as a linear gradient, with no separate radial
            // case.
            string bgCss = bgE.FillType != ColorFillType.Solid
                ? $"linear-gradient({bgE.Color1 ?? "#9E77ED"}, {bgE.Color2 ?? "#6941C6"})"
                : bgE.Color1 ?? "#9E77ED";
            return $"background: {bgCss}; color: {textColor};";
        }
        public string PvSize
        {
            get => _pvSize;
            // Saves on every assignment, even when the value is unchanged, because the result of
            // SetProperty is not checked.
            set { SetProperty(ref _pvSize, value); Save("CapturePvSize", value); }
        }
        public string PvFillMode
        {
            get => _pvFillMode;
            // The private setter only stores and saves. Position handling for fullscreen lives in
            // SetPvFillMode, which should be used instead.
            private set { SetProperty(ref _pvFillMode, value); Save("CapturePvFillMode", value); }
        }
        public int CameraPositionIndex
        {
            get
            {
                if (!_capturePromptEnabled) return -1;
                // Returns -1 while the capture prompt is disabled. Otherwise it maps the direction
                // to index 1, 7, 3 or 5. Any unrecognised string maps to 1, the same as "Up".
                return _cameraPosition switch { "Down" => 7, "Left" => 3, "Right" => 5, _ => 1 };
            }
        }
        public void SetCameraPositionIndex(int i)
        {
            // A negative index turns the prompt off and leaves the stored direction unchanged, so
            // re-enabling later restores it.
            if (i < 0)
            {
                if (!_capturePromptEnabled) return;
                _capturePromptEnabled = false;
                Save("DslrCapturePromptEnabled", false);
                OnPropertyChanged(nameof(CameraPositionIndex));
                return;
            }
            // Only indices 1, 3, 5 and 7 are accepted. Any other index is ignored and nothing is
            // saved.
            string dm = i switch { 1 => "Up", 7 => "Down", 3 => "Left", 5 => "Right", _ => null };
            if (dm == null) return;
            bool changed = false;
            // Picking a direction also re-enables the prompt. Example: prompt off, direction "Up",
            // index 1 gives prompt on, direction unchanged, and a single notification.
            if (!_capturePromptEnabled) { _capturePromptEnabled = true; Save("DslrCapturePromptEnabled", true); changed = true; }
            if (dm != _cameraPosition) { _cameraPosition = dm; Save("CameraPosition", dm); changed = true; }
            if (changed) OnPropertyChanged(nameof(CameraPositionIndex));
        }
        public bool PvFullscreen => PvFillMode == "Fullscreen";
        public bool PvFit        => PvFillMode == "Fit";
        /// <summary>
        /// Each assignment saves the flag and tells the view that CapturePreviewVisible changed.
        /// </summary>
        public bool PvEnabled    { get => _pvEnabled; private set { SetProperty(ref _pvEnabled, value); Save("CapturePvEnabled", value); OnPropertyChanged(nameof(CapturePreviewVisible)); } }
        public void SetPvEnabled(bool on) { PvEnabled = on; OnPropertyChanged(string.Empty); }

        public int PreviewGridIndex
        {
            // Reports -1 while the preview is disabled, even though PreviewPos keeps its last
            // index.
            get => PvEnabled ? PreviewPos.ActiveIndex : -1;
        }
        public void SetPreviewGridIndex(int i)
        {
            // A negative index disables the preview without touching PreviewPos. Any other index
            // enables it and moves it there.
            if (i < 0) SetPvEnabled(false);
            else
            {
                if (!PvEnabled) PvEnabled = true;
                SetPreviewPos(i);
            }
        }
        public bool CapturePreviewVisible
        {
            get => PvEnabled;
        }
        /// <summary>
        /// Remembers the preview position while fullscreen has hidden it, and holds -1 when nothing
        /// is remembered. It is not persisted, so after a reload a return from fullscreen falls
        /// back to 4.
        /// </summary>
        private int _pvPosBeforeDisable = -1;
        public string CountdownSize { get => _countdownSize; set { SetProperty(ref _countdownSize, value); Save("CaptureCountdownSize", value); } }
        public string ThumbSize     { get => _thumbSize;     set { SetProperty(ref _thumbSize, value);     Save("CaptureThumbSize", value); } }
        public string LogoSize      { get => _logoSize;      set { SetProperty(ref _logoSize, value);      Save("CaptureLogoSize", value); } }
        public string DashOpacity   { get => _dashOpacity;   set { SetProperty(ref _dashOpacity, value);   Save("CaptureDashOpacity", value); } }
        public int BgOpacity          { get => _bgOpacity;          set { SetProperty(ref _bgOpacity, value);          Save("CaptureBgOpacity", value); } }
        public int LivePreviewOpacity { get => _livePreviewOpacity; set { SetProperty(ref _livePreviewOpacity, value); Save("CaptureLivePreviewOpacity", value); } }
        public bool FlashEnabled     => _flashEnabled;
        /// <summary>
        /// Flash changes re-raise every property, not just this one.
        /// </summary>
        public int  FlashThickness    { get => _flashThickness; set { SetProperty(ref _flashThickness, value); Save("FlashEffectThickness", value); OnPropertyChanged(string.Empty); } }
        public string FlashColor      { get => _flashColor;     set { SetProperty(ref _flashColor, value);     Save("FlashEffectColor", value);     OnPropertyChanged(string.Empty); } }
        /// <summary>
        /// Exposes the flash color as a 0 to 100 slider value, where 50 is white, lower values are
        /// cooler and higher values are warmer.
        /// </summary>
        public int FlashColorTemp
        {
            get => ColorToTemp(_flashColor);
            set => FlashColor = TempToHex(value);
        }
        /// <summary>
        /// Below 50 it blends from #DCEBFF toward white, and above 50 from white toward #FFDCB4.
        /// Example: 25 gives u = 0.5, so r = 220 + 18 = 238, g = 235 + 10 = 245 and b = 255, which
        /// is #EEF5FF. The value 100 gives #FFDCB4.
        /// </summary>
        private static string TempToHex(int t)
        {
            t = Math.Clamp(t, 0, 100);
            int r, g, b;
            if (t <= 50) { double u = t / 50.0; r = 220 + (int)Math.Round(35 * u); g = 235 + (int)Math.Round(20 * u); b = 255; }
            else         { double u = (t - 50) / 50.0; r = 255; g = 255 - (int)Math.Round(35 * u); b = 255 - (int)Math.Round(75 * u); }
            return $"#{r:X2}{g:X2}{b:X2}";
        }
        /// <summary>
        /// Approximate inverse of TempToHex that reads only red and blue. If blue is at least red,
        /// the color is on the cool side, scaled from red; otherwise it is on the warm side, scaled
        /// from blue. Example: #FFDCB4 has r 255 and b 180, so the result is 50 + 75/75 × 50 = 100.
        /// </summary>
        private static int ColorToTemp(string hex)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(hex) && hex.StartsWith("#") && hex.Length >= 7)
                {
                    int r = Convert.ToInt32(hex.Substring(1, 2), 16);
                    int b = Convert.ToInt32(hex.Substring(5, 2), 16);
                    return Math.Clamp(b >= r ? (int)Math.Round((r - 220) / 35.0 * 50) : 50 + (int)Math.Round((255 - b) / 75.0 * 50), 0, 100);
                }
            }
            catch { }
            // Short, malformed or non-hex strings give the neutral value 50.
            return 50;
        }
        public string BackgroundMediaSrc      { get => _backgroundMediaSrc; private set => SetProperty(ref _backgroundMediaSrc, value); }
        public bool   IsBackgroundVideo       { get => _isBackgroundVideo;  private set => SetProperty(ref _isBackgroundVideo, value); }
        public bool   HasBackground           => !string.IsNullOrEmpty(BackgroundMediaSrc);

        public void LoadBackgroundPreview()
        {
            // Resolution of the capture background key, including the source URL and video
            // detection, is done by the shared resolver.
            var bg = ScreenBackgroundResolver.Resolve(
                _settingsService, _fileTypeMapper, _mediaServer, "CaptureScreenExtraBackground");
            BackgroundMediaSrc = bg.Src;
            IsBackgroundVideo  = bg.IsVideo;
            OnPropertyChanged(nameof(HasBackground));
        }

        /// <summary>
        /// Only logs and shows the warning dialog. The reset runs only if the user picks Reset,
        /// since Cancel has no action.
        /// </summary>
        public async Task OpenResetModalAsync()
        {
            _telemetry.Log("screen_design_reset_opened", ("tab", "capture"));
            await _userDialogs.ShowDialogMessageAsync(
                UserDialogNotifierType.Warning,
                _l10n["ResetCaptureConfirm"],
                _l10n["ResetToDefaults"],
                _l10n["Reset"],   async () => await ApplyCaptureResetAsync(),
                _l10n["Cancel"],  null);
        }

        private Task ApplyCaptureResetAsync()
        {
            _telemetry.Log("screen_design_reset_applied", ("tab", "capture"));
            // This is cleared before the fill mode is set to Fit, so a remembered fullscreen
            // position cannot override the position 4 set on the next line.
            _pvPosBeforeDisable = -1;
            // These setters each save their key, log telemetry and notify, so every default is
            // persisted individually.
            SetPreviewPos(4);
            PvSize    = "Large";
            SetPvFillMode("Fit");
            SetCountdownPos(4);
            CountdownSize = "Large";
            SetThumbPos(8);
            ThumbSize     = "Medium";
            SetLogoPos(1);
            LogoSize      = "Medium";
            SetDashIconPos(7);
            DashOpacity   = "100";
            SetCancelPos(2);
            // Stores a toggled image entry with LocalId -1, which marks "no file", so the capture
            // screen has no extra background of its own.
            _settingsService.SaveSettingAsync("CaptureScreenExtraBackground", new FileSettingEntry
            {
                Key       = "CaptureScreenExtraBackground",
                IsToggled = true,
                Type      = GalriVio.UserDataLibrary.Core.Enums.FileType.Image,
                LocalId   = -1,
                CloudId   = ""
            });
            // These overrides are removed rather than overwritten, and the fields are set
            // directly. The background opacity then follows the global UI value again, as it does
            // in LoadSettings.
            _settingsService.RemoveSettingAsync("CaptureBgOpacity", false);
            _bgOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
            _settingsService.RemoveSettingAsync("CaptureLivePreviewOpacity", false);
            _livePreviewOpacity = 100;
            _settingsService.RemoveSettingAsync("CapturePvEnabled", false);
            _pvEnabled          = true;
            _settingsService.RemoveSettingAsync("FlashEffectThickness", false);
            _flashThickness     = 41;
            _settingsService.RemoveSettingAsync("FlashEffectColor", false);
            _flashColor         = "#FFFFFF";
            LoadBackgroundPreview();
            // Fields assigned directly above raise nothing themselves, so one full notification
            // refreshes the view.
            OnPropertyChanged(string.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each position setter stores the index, saves it and refreshes every binding. The index
        /// is not range-checked here.
        /// </summary>
        public void SetPreviewPos(int i)     { PreviewPos.ActiveIndex = i;   Save("CapturePvPos", i);          OnPropertyChanged(string.Empty); }
        public void SetCountdownPos(int i)   { CountdownPos.ActiveIndex = i; Save("CaptureCountdownPos", i);   OnPropertyChanged(string.Empty); }
        public void SetThumbPos(int i)       { ThumbPos.ActiveIndex = i;     Save("CaptureThumbPos", i);       OnPropertyChanged(string.Empty); }
        public void SetLogoPos(int i)        { LogoPos.ActiveIndex = i;      Save("CaptureLogoPos", i);        OnPropertyChanged(string.Empty); }
        public void SetDashIconPos(int i)    { DashIconPos.ActiveIndex = i;  Save("CaptureDashPos", i);        OnPropertyChanged(string.Empty); }
        public void SetCancelPos(int i)      { CancelPos.ActiveIndex = i;    Save("CaptureCancelPos", i);      OnPropertyChanged(string.Empty); }
        public void SetPvFillMode(string mode)
        {
            PvFillMode = mode;
            // Fullscreen hides the positioned preview and remembers its index. If the position is
            // already hidden, any earlier memory is kept.
            if (mode == "Fullscreen")
            {
                _pvPosBeforeDisable = PreviewPos.ActiveIndex >= 0 ? PreviewPos.ActiveIndex : _pvPosBeforeDisable;
                PreviewPos.ActiveIndex = -1;
                Save("CapturePvPos", -1);
            }
            else if (_pvPosBeforeDisable >= 0 || PreviewPos.ActiveIndex < 0)
            {
                int restored = _pvPosBeforeDisable >= 0 ? _pvPosBeforeDisable : 4;
                PreviewPos.ActiveIndex = restored;
                Save("CapturePvPos", restored);
                _pvPosBeforeDisable = -1;
            }
            OnPropertyChanged(string.Empty);
        }
        public void SetPvSize(string v)        { PvSize = v; }
        public void SetCountdownSize(string v) { CountdownSize = v; }
        public void SetThumbSize(string v)     { ThumbSize = v; }
        public void SetLogoSize(string v)      { LogoSize = v; }
        public void SetDashOpacity(string v)   { DashOpacity = v; }

        // React to setting changes from other screens / main settings
        private void OnSettingChanged(object sender, SettingsLibrary.Models.SettingValueChangedEventArgs e)
        {
            // Changes to the global default background are also passed to the background reload,
            // alongside the capture-specific key.
            if (e.Key == "CaptureScreenExtraBackground" || e.Key == "UIDefaultBackground") LoadBackgroundPreview();
            if (e.Key == "UIDefaultLogo") LoadLogoPreview();
            // Color getters read the settings on every access, so raising a notification for all
            // properties is enough to redraw them.
            if (_mainColorKeys.Contains(e.Key)) OnPropertyChanged(string.Empty);
            // The global opacity only applies while no capture-specific override is saved.
            if (e.Key == "UIBackgroundOpacity" && !_settingsService.HasSetting("CaptureBgOpacity")) { _bgOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20; OnPropertyChanged(nameof(BgOpacity)); }
            if (e.Key == "FlashEffectEnabled") { _flashEnabled = _settingsService.GetValue<bool?>("FlashEffectEnabled") ?? false; OnPropertyChanged(nameof(FlashEnabled)); OnPropertyChanged(string.Empty); }
        }

        /// <summary>
        /// Logs the key but not the value, then starts the save. Only exceptions thrown before
        /// SaveSettingAsync returns are caught here.
        /// </summary>
        private void Save<T>(string key, T value)
        {
            _telemetry?.Log("setting_changed", ("setting_key", key));
            try { _settingsService.SaveSettingAsync(key, value); } catch { }
        }

        public override void Dispose()
        {
            // Unsubscribes from the settings and camera-change events so the shared services stop
            // calling back into this view model, then releases the preview subscription.
            base.Dispose();
            _settingsService.AnyValueChanged -= OnSettingChanged;
            if (_preview != null) _preview.CameraChanged -= OnSelectedCameraChanged;
            CleanupOwnedResources();
        }

        /// <summary>
        /// Keys whose change triggers a full refresh of the color and style getters.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> _mainColorKeys =
            new System.Collections.Generic.HashSet<string>
            {
                "UIColorsBackground", "UIColorsPrimary", "UIColorsSecondary",
                "UIColorsButtonBG",   "UIColorsButtonText", "UIColorsCountdown",
                "UIColorsTheme"
            };
    }
}
