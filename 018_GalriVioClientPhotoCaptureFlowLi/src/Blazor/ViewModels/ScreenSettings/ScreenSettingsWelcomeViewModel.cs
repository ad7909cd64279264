/*
 * Backs the Welcome screen's design settings page by reading the welcome layout, style and media
 * keys from the settings service into private fields and exposing them as bindable properties
 * whose setters write straight back. It also builds CSS strings for a live theme preview from the
 * stored colour entries and resolves logo and background files into media sources the Blazor view
 * can load. LoadSettings fills the state, and ReloadSettings also runs it. The constructor
 * subscribes to AnyValueChanged so that changes made on other pages refresh the background, logo,
 * colours, opacity and orientation here. An optional preview camera from the service locator
 * drives the live camera view; LoadSettings attaches its events and Dispose detaches them. Reset
 * asks for confirmation in a dialog and then writes each value back to its default.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary;
using GalriVio.Client.SettingsLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings;

/// <summary>
/// Each editable value has a private field that LoadSettings fills and the property setter persists
/// through Save. Changing a property therefore updates the bound UI and the stored setting
/// together.
/// </summary>
public class ScreenSettingsWelcomeViewModel : SettingsViewModelBase
{
    // ── Services ──────────────────────────────────────────────────────────────
    private readonly ISettingsService          _settingsService;
    private readonly FileTypeMauiMapper        _fileTypeMapper;
    /// <summary>
    /// RegisterFile turns a local file path into the source string the view binds to. It is called
    /// under one fixed name per slot: "logo_welcome", "bgimg_welcome" and "bgvid_welcome".
    /// </summary>
    private readonly BlazorMediaHelperService  _mediaServer;
    private readonly BlazorUserDialogService   _userDialogs;
    private readonly SettingsL10n              _l10n;
    private readonly IAppTelemetry             _telemetry;
    // Null when no preview camera is registered.
    private readonly IScreenPreviewCamera?     _preview =
        ServiceHelper.GetService<IScreenPreviewCamera>();

    // ── Position models ───────────────────────────────────────────────────────
    public WelcomePositionModel CameraPos      { get; } = new(-1);
    /// <summary>
    /// The constructor argument is the starting grid index, which LoadSettings replaces. An index
    /// of -1 means off the grid, and CamPreviewVisible treats any index of 0 or more as placed.
    /// </summary>
    public WelcomePositionModel CtaPos         { get; } = new(4);
    public WelcomePositionModel SessionBtnsPos { get; } = new(4);
    public WelcomePositionModel GalleryPos     { get; } = new(8);
    public WelcomePositionModel LogoPos        { get; } = new(1);
    public WelcomePositionModel DashIconPos    { get; } = new(7);

    // ── Field ─────────────────────────────────────────────────────────────────
    // Default: Cover (fill).
    private string _camFillMode     = "Cover";

    /// <summary>
    /// Fill mode is compared as a literal string. "Fullscreen" and "Fit" stretch the camera off the
    /// grid in SetCamFillMode, and every other value keeps it on the grid.
    /// </summary>
    private string _camExposure     = "Default";

    /// <summary>
    /// Only matters when the fill mode is Fullscreen or Fit. CamPreviewVisible ignores it for the
    /// other modes.
    /// </summary>
    private bool   _camFsEnabled    = true;

    private string _ctaSize         = "Large";

    private string _ctaAlign        = "Center";

    /// <summary>
    /// Persisted under TouchToStartText rather than a Welcome-prefixed key.
    /// </summary>
    private string _customTextValue = "Touch to Start";

    private bool   _sbShowLabels    = true;

    private string _sbShape         = "Circle";

    private string _sbStyle         = "Outline";

    private bool   _galShowLabels   = true;

    private string _galSize         = "Large";

    private string _logoSize        = "Medium";
    /// <summary>
    /// An empty string means no logo to show, and HasLogo tests for exactly that.
    /// </summary>
    private string _logoMediaSrc   = "";
    private bool   _logoEnabled    = true;

    /// <summary>
    /// Kept as a string percentage, the same way the picker passes it to SetDashOpacity.
    /// </summary>
    private string _dashOpacity     = "100";

    /// <summary>Background photo/video opacity for the Welcome screen only
    /// (0–100). Decoupled from the global UIBackgroundOpacity so screens can
    /// differ; falls back to the global until the user changes it.</summary>
    private int _welcomeBgOpacity = 20;

    /// <summary>Live-preview visibility on the Welcome screen only (0–100),
    /// decoupled from the global LivePreviewOpacity. 100 = camera shown
    /// (default); 0 = hidden; 30/50 = ghost.</summary>
    private int _livePreviewOpacity = 100;

    /// <summary>
    /// Starts on the sample so HasBackground is true before LoadBackgroundPreview runs.
    /// </summary>
    private string  _backgroundMediaSrc = BoothBackgroundDefaults.Sample;

    /// <summary>
    /// Tells the view whether BackgroundMediaSrc points to a video or an image.
    /// </summary>
    private bool    _isBackgroundVideo;

    // Undo stack for the Fullscreen side-effect: when fullscreen flips the
    // camera FROM a grid placement to off-grid (-1), remember the grid so
    // toggling back restores it. -1 = nothing remembered.
    private int _camPosBeforeDisable = -1;

    // ── Constructor ───────────────────────────────────────────────────────────
    public ScreenSettingsWelcomeViewModel(
        ISettingsService           settingsService,
        FileTypeMauiMapper         fileTypeMapper,
        BlazorMediaHelperService   mediaServer,
        BlazorUserDialogService    userDialogs,
        SettingsL10n               l10n,
        IAppTelemetry              telemetry)
        : base(settingsService)
    {
        _settingsService = settingsService;
        _fileTypeMapper  = fileTypeMapper;
        _mediaServer     = mediaServer;
        _userDialogs     = userDialogs;
        _l10n            = l10n;
        _telemetry       = telemetry;
        // The handler runs for a change to any key anywhere in the settings service, so
        // OnSettingChanged filters by key. Dispose removes this subscription.
        _settingsService.AnyValueChanged += OnSettingChanged;
    }

    /// <summary>
    /// A reload reruns the full LoadSettings, which re-reads every key, re-resolves media,
    /// reattaches camera events and notifies every property.
    /// </summary>
    protected override void ReloadSettings() => LoadSettings();

    // ── LoadSettings ─────────────────────────────────────────────────────────
    public void LoadSettings()
    {
        // The catch is empty, so a read that throws partway leaves the later fields as they were
        // and skips the media loaders and the change notification.
        try
        {
            // Reading as int? makes an absent key come back null, so the ?? default applies only
            // when nothing is stored.
            CameraPos.ActiveIndex      = _settingsService.GetValue<int?>("WelcomeCamPos")       ?? -1;
            CtaPos.ActiveIndex         = _settingsService.GetValue<int?>("WelcomeCtaPos")       ?? 4;
            SessionBtnsPos.ActiveIndex = _settingsService.GetValue<int?>("WelcomeSBPos")        ?? 4;
            GalleryPos.ActiveIndex     = _settingsService.GetValue<int?>("WelcomeGalleryPos")   ?? 8;
            // With no stored value the logo falls back to -1, which is off the grid.
            LogoPos.ActiveIndex        = _settingsService.GetValue<int?>("WelcomeLogoPos")      ?? -1;
            DashIconPos.ActiveIndex    = _settingsService.GetValue<int?>("WelcomeDashPos")      ?? 7;

            _camFillMode     = _settingsService.GetValue<string>("WelcomeCamFillMode")     ?? "Cover";
            _camExposure     = _settingsService.GetValue<string>("WelcomeCamExposure")     ?? "Default";
            // Reading as bool? lets an absent key default to true instead of false.
            _camFsEnabled    = _settingsService.GetValue<bool?>("WelcomeCamFsEnabled")     ?? true;
            _ctaSize         = _settingsService.GetValue<string>("WelcomeCtaSize")         ?? "Large";
            _ctaAlign        = _settingsService.GetValue<string>("WelcomeCtaAlign")        ?? "Center";
            _customTextValue = _settingsService.GetValue<string>("TouchToStartText")      ?? "Touch to Start";
            _sbShowLabels    = _settingsService.GetValue<bool?>("WelcomeSBShowLabels")     ?? true;
            _sbShape         = _settingsService.GetValue<string>("WelcomeSBShape")         ?? "Circle";
            _sbStyle         = _settingsService.GetValue<string>("WelcomeSBStyle")         ?? "Outline";
            _galShowLabels   = _settingsService.GetValue<bool?>("WelcomeGalShowLabels")    ?? true;
            _galSize         = _settingsService.GetValue<string>("WelcomeGalSize")         ?? "Large";
            _logoSize        = _settingsService.GetValue<string>("WelcomeLogoSize")        ?? "Medium";
            _dashOpacity     = _settingsService.GetValue<string>("WelcomeDashOpacity")     ?? "100";
            // Decoupled opacity with migration: fall back to the global value
            // once so the photo doesn't "reset" on upgrade until the user
            // changes it here.
            _welcomeBgOpacity = _settingsService.GetValue<int?>("WelcomeBgOpacity")
                ?? _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
            // Unlike the background opacity, this has no global fallback: an absent key always
            // means 100.
            _livePreviewOpacity = _settingsService.GetValue<int?>("WelcomeLivePreviewOpacity") ?? 100;

            // Media loaders run after the fields are read. InitCaptureService runs here, so camera
            // events are attached on every load.
            LoadBackgroundPreview();
            LoadLogoPreview();
            InitCaptureService();

            // An empty property name tells bindings that every property may have changed. That
            // also covers computed ones such as CamPreviewVisible and HasBackground.
            OnPropertyChanged(string.Empty);
        }
        catch { }
    }

    // ── Logo ──────────────────────────────────────────────────────────────────
    public string LogoMediaSrc
    {
        get => _logoMediaSrc;
        private set => SetProperty(ref _logoMediaSrc, value);
    }

    /// <summary>
    /// Computed rather than stored, so SetProperty on LogoMediaSrc does not raise it. Each exit of
    /// LoadLogoPreview raises it by hand.
    /// </summary>
    public bool HasLogo => !string.IsNullOrEmpty(LogoMediaSrc);

    /// On/off from UIDefaultLogo.IsToggled — the same flag every other Design
    /// page uses to hide/show the logo. The picker/reset still set WHICH file.
    public bool LogoEnabled
    {
        get => _logoEnabled;
        private set => SetProperty(ref _logoEnabled, value);
    }

    public void LoadLogoPreview()
    {
        try
        {
            var entry = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
            // Enabled requires an existing, toggled entry. The file is still resolved when the
            // logo is disabled, so LogoMediaSrc can be set while LogoEnabled is false.
            LogoEnabled = entry != null && entry.IsToggled;
            // A negative LocalId means no local file has been picked, which is treated the same as
            // a missing entry.
            if (entry == null || entry.LocalId < 0)
            {
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }

            // Both an unknown file type (no processor) and an unknown id end with a null entity
            // and no logo.
            var localEntity = _fileTypeMapper.GetFileProcessorService(entry.Type)?.GetFile(entry.LocalId);
            if (localEntity == null)
            {
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }

            // A stored file record can point at a path no longer on disk. That case also clears
            // the logo instead of registering a dead path.
            if (!FileHelper.Exists(localEntity.LocalPath))
            {
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }

            // Without a recorded MIME type the logo is served as PNG.
            var mime = localEntity.MimeType ?? "image/png";
            LogoMediaSrc = _mediaServer.RegisterFile("logo_welcome", localEntity.LocalPath, mime);
            OnPropertyChanged(nameof(HasLogo));
        }
        catch
        {
            // Any exception during resolution leaves the page showing no logo rather than a stale
            // one.
            LogoMediaSrc = "";
            OnPropertyChanged(nameof(HasLogo));
        }
    }

    // ── Live theme preview ────────────────────────────────────────────────────
    public string PreviewContainerStyle => BuildPreviewContainerStyle();
    /// <summary>
    /// Each preview property reads the settings again on every get. A full notification after a
    /// colour change is enough to make the view pick up new values.
    /// </summary>
    public string PreviewPrimaryColor    => BuildColorCss("UIColorsPrimary",   "#B692F6");
    /// <summary>
    /// Secondary and countdown use only Color1, so a gradient entry previews as its first colour.
    /// </summary>
    public string PreviewSecondaryColor  => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";
    public string PreviewCountdownColor  => LoadColorEntry("UIColorsCountdown")?.Color1 ?? "#F472B6";

    public string PreviewBtnStyle        => BuildPreviewBtnStyle();
    public string PreviewBtnBgCss        => BuildColorCss("UIColorsButtonBG", "#9E77ED", "#6941C6");
    public string PreviewBtnBorderColor  => LoadColorEntry("UIColorsButtonBG")?.Color1 ?? "#9E77ED";
    public string PreviewBtnTextColor    => LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";
    /// <summary>
    /// The theme string and colours are handed to ScreenThemeHelper, which picks the label colour.
    /// The icon colour below also depends on SbStyle.
    /// </summary>
    public string PreviewSessionLabelColor =>
        ScreenThemeHelper.ResolveSessionLabelColor(_settingsService.GetValue<string>("UIColorsTheme"), PreviewBtnTextColor, LoadColorEntry("UIColorsPrimary")?.Color1);

    public string PreviewSessionIconColor =>
        ScreenThemeHelper.ResolveSessionIconColor(_settingsService.GetValue<string>("UIColorsTheme"), SbStyle, PreviewBtnTextColor, LoadColorEntry("UIColorsPrimary")?.Color1);

    /// <summary>
    /// A read that throws becomes null, which every caller treats as "use the hard-coded fallback".
    /// </summary>
    private ColorSettingEntry? LoadColorEntry(string key)
    {
        try { return _settingsService.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }

    /// <summary>
    /// A solid fill returns Color1. For a gradient, c2 is taken from Color2, then fallback2, then
    /// fallback. For example, a linear entry with Color1 "#111111" and no Color2 under
    /// UIColorsButtonBG gives "linear-gradient(135deg, #111111, #6941C6)".
    /// </summary>
    private string BuildColorCss(string key, string fallback, string? fallback2 = null)
    {
        var e = LoadColorEntry(key);
        if (e == null) return fallback;
        if (e.FillType == ColorFillType.Solid) return e.Color1 ?? fallback;
        var c2 = e.Color2 ?? fallback2 ?? fallback;
        return e.GradientType == ColorGradientType.Radial
            ? $"radial-gradient(circle, {e.Color1 ?? fallback}, {c2})"
            : $"linear-gradient(135deg, {e.Color1 ?? fallback}, {c2})";
    }

    /// <summary>
    /// Same solid or gradient choice as BuildColorCss, but the linear form has no angle, so CSS
    /// draws it top to bottom. The result is a full declaration ending in a semicolon, not a bare
    /// colour.
    /// </summary>
    private string BuildPreviewContainerStyle()
    {
        var e = LoadColorEntry("UIColorsBackground");
        string bg;
        if (e == null) bg = "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        else if (e.FillType == ColorFillType.Solid) bg = e.Color1 ?? "#3E1C96";
        else if (e.GradientType == ColorGradientType.Radial)
            bg = $"radial-gradient(circle, {e.Color1 ?? "#3E1C96"}, {e.Color2 ?? "#0C0A1D"})";
        else
            bg = $"linear-gradient({e.Color1 ?? "#3E1C96"}, {e.Color2 ?? "#0C0A1D"})";
        return $"background: {bg};";
    }

    /// <summary>
    /// GradientType is ignored here: any non-solid button fill previews as an angle-less linear
    /// gradient. The text colour is appended to the same style string.
    /// </summary>
    private string BuildPreviewBtnStyle()
    {
        var bg   = LoadColorEntry("UIColorsButtonBG");
        var text = LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";
        // With no stored button colour, the style uses the default fill but still uses any stored
        // text colour.
        if (bg == null) return $"background: #9E77ED; color: {text};";
        string fill = bg.FillType == ColorFillType.Solid
            ? (bg.Color1 ?? "#9E77ED")
            : $"linear-gradient({bg.Color1 ?? "#9E77ED"}, {bg.Color2 ?? "#6941C6"})";
        return $"background: {fill}; color: {text};";
    }

    // Subscribes to the shared preview camera; holds a reference and never
    // disposes it.
    private void InitCaptureService()
    {
        // Handlers are removed before being added, so calling this on every LoadSettings leaves
        // each handler attached exactly once.
        if (_preview != null)
        {
            _preview.CameraChanged -= OnCameraChanged;
            _preview.CameraChanged += OnCameraChanged;
            _preview.FirstFrameReceived -= OnPreviewFirstFrame;
            _preview.FirstFrameReceived += OnPreviewFirstFrame;
        }
    }

    /// <summary>
    /// Relays the camera's first frame to the view through this view model's own event.
    /// </summary>
    private void OnPreviewFirstFrame() => FirstFrameReceived?.Invoke();

    // ── Camera orientation ───────────────────────────────────────────────────
    // Sensor rotation + preview rotation decide whether the preview is
    // portrait.
    private void OnCameraChanged(object? sender, EventArgs e) =>
        OnPropertyChanged(nameof(CamIsPortrait));

    /// <summary>
    /// Rotations are summed modulo 360, and only 90 or 270 count as portrait. For example, sensor
    /// 90 plus preview 180 gives 270, which is portrait, while 90 plus 270 gives 0, which is
    /// landscape.
    /// </summary>
    public bool CamIsPortrait
    {
        get
        {
            var r = ((_settingsService.GetValue<int?>("CameraSensorRotation") ?? 0)
                     + (_preview?.RotationDegrees ?? 0)) % 360;
            return r == 90 || r == 270;
        }
    }

    public event Action? FirstFrameReceived;

    /// <summary>
    /// With no camera registered, these members report no stream and no canvas, so the view shows
    /// no live source.
    /// </summary>
    public bool UseMjpegStream   => _preview?.UseMjpegStream  ?? false;
    public string? MjpegStreamUrl => _preview?.MjpegStreamUrl;

    // JS-push preview: no stream url, runtime-attached.
    public bool UseCanvasPreview => _preview?.UseCanvasPreview ?? false;

    /// <summary>
    /// Attaching JS can change what the camera reports for the stream. The two notifications below
    /// make the bindings read it again.
    /// </summary>
    public void SetJSRuntime(IJSRuntime js)
    {
        _preview?.AttachJs(js);
        // The stream URL may only resolve once JS is attached — re-evaluate
        // the bindings that use it.
        OnPropertyChanged(nameof(UseMjpegStream));
        OnPropertyChanged(nameof(MjpegStreamUrl));
    }

    /// <summary>
    /// Returns a completed task when there is no camera, so callers can always await it.
    /// </summary>
    public Task StartCameraPreviewAsync(CancellationToken ct = default) =>
        _preview?.StartAsync(ct) ?? Task.CompletedTask;

    public void StopCameraPreview() => _preview?.Stop();

    /// <summary>
    /// Dispose also calls this as its last step.
    /// </summary>
    public void CleanupOwnedResources() => _preview?.ReleaseSubscription();

    public Task ApplySavedBrightnessAsync() => _preview?.ApplySavedBrightnessAsync() ?? Task.CompletedTask;

    // ── Camera properties ─────────────────────────────────────────────────────
    public string CamFillMode
    {
        get => _camFillMode;
        // The setter is private; SetCamFillMode is the public entry point because it also moves
        // the camera on or off the grid.
        private set { SetProperty(ref _camFillMode, value); Save("WelcomeCamFillMode", value); }
    }

    public string CamExposure
    {
        get => _camExposure;
        private set { SetProperty(ref _camExposure, value); Save("WelcomeCamExposure", value); }
    }

    /// <summary>−50…+50. Routed through the preview camera so the live
    /// preview itself gets brighter/darker; persisted only if the camera
    /// rejects it.</summary>
    public int CamBrightness
    {
        // Reads live from the camera when one is registered. Otherwise it uses the persisted
        // PreviewBrightness value.
        get => _preview?.GetCameraBrightness() ?? _settingsService.GetValue<int>("PreviewBrightness");
        private set
        {
            // Try native first; persist only if native rejected it.
            if (_preview?.SetCameraBrightness(value) != true)
                Save("PreviewBrightness", value);
            // There is no backing field, so the value and the two flags derived from it are
            // notified by hand.
            OnPropertyChanged(nameof(CamBrightness));
            OnPropertyChanged(nameof(CamBrighter));
            OnPropertyChanged(nameof(CamDarker));
        }
    }

    /// <summary>
    /// Input is clamped before it reaches the camera. For example, 80 becomes 50 and -75 becomes
    /// -50.
    /// </summary>
    public void SetCamBrightness(int value) => CamBrightness = Math.Clamp(value, -50, 50);

    /// <summary>Independent of the Preview Position grid — the camera can be
    /// live as a fullscreen backdrop with no grid cell ticked.</summary>
    public bool CamFsEnabled
    {
        get => _camFsEnabled;
        // Persisting alone does not refresh CamPreviewVisible. SetCamFsEnabled adds the full
        // notification.
        private set { SetProperty(ref _camFsEnabled, value); Save("WelcomeCamFsEnabled", value); }
    }

    // Computed from CamFillMode, so Fullscreen and Fit are mutually exclusive.
    public bool CamFullscreen => CamFillMode == "Fullscreen";
    /// <summary>
    /// Both flags come from one string, so at most one of CamFullscreen and CamFit can be true.
    /// </summary>
    public bool CamFit        => CamFillMode == "Fit";

    // Frame is shown whenever a cell is ticked OR the fullscreen backdrop is on.
    public bool CamPreviewVisible =>
        CameraPos.ActiveIndex >= 0 || ((CamFullscreen || CamFit) && CamFsEnabled);

    /// <summary>
    /// Flags for the view. At 0 both are false.
    /// </summary>
    public bool CamBrighter => CamBrightness > 0;
    public bool CamDarker   => CamBrightness < 0;

    public string CtaSize
    {
        get => _ctaSize;
        // These public setters persist on every assignment, so each UI change is saved at once.
        set { SetProperty(ref _ctaSize, value); Save("WelcomeCtaSize", value); }
    }

    public string CtaAlign
    {
        get => _ctaAlign;
        set { SetProperty(ref _ctaAlign, value); Save("WelcomeCtaAlign", value); }
    }

    public string CustomTextValue
    {
        get => _customTextValue;
        set
        {
            // The value is stored and saved first, then a telemetry event records only whether
            // text is present and its length, never the text.
            ApplyCustomTextValue(value);
            // A null value logs length 0 and has_value false.
            _telemetry.Log("screen_design_welcome_custom_text_changed", ("has_value", !string.IsNullOrEmpty(value)), ("length", value?.Length ?? 0));
        }
    }

    private void ApplyCustomTextValue(string value)
    {
        // Welcome's CTA input is the display string itself (e.g. "Touch to
        // Start"). Stored under TouchToStartText for ALL modes — this is the
        // one source of truth the CTA renderer reads.
        SetProperty(ref _customTextValue, value);
        // The reset path calls ApplyCustomTextValue directly, so restoring the default text logs
        // no custom-text event.
        Save("TouchToStartText", value);
    }

    public bool SbShowLabels
    {
        get => _sbShowLabels;
        set { SetProperty(ref _sbShowLabels, value); Save("WelcomeSBShowLabels", value); }
    }

    public string SbShape
    {
        get => _sbShape;
        set { SetProperty(ref _sbShape, value); Save("WelcomeSBShape", value); }
    }

    public string SbStyle
    {
        get => _sbStyle;
        set { SetProperty(ref _sbStyle, value); Save("WelcomeSBStyle", value); }
    }

    public bool GalShowLabels
    {
        get => _galShowLabels;
        set { SetProperty(ref _galShowLabels, value); Save("WelcomeGalShowLabels", value); }
    }

    public string GalSize
    {
        get => _galSize;
        set { SetProperty(ref _galSize, value); Save("WelcomeGalSize", value); }
    }

    public string LogoSize
    {
        get => _logoSize;
        set { SetProperty(ref _logoSize, value); Save("WelcomeLogoSize", value); }
    }

    public string DashOpacity
    {
        get => _dashOpacity;
        set { SetProperty(ref _dashOpacity, value); Save("WelcomeDashOpacity", value); }
    }

    public int WelcomeBgOpacity
    {
        get => _welcomeBgOpacity;
        // Writing this key ends the link to the global opacity, because OnSettingChanged stops
        // following UIBackgroundOpacity once WelcomeBgOpacity exists.
        set { SetProperty(ref _welcomeBgOpacity, value); Save("WelcomeBgOpacity", value); }
    }

    public int LivePreviewOpacity
    {
        get => _livePreviewOpacity;
        // Persisted only under the Welcome key; no other opacity setting feeds it after load.
        set { SetProperty(ref _livePreviewOpacity, value); Save("WelcomeLivePreviewOpacity", value); }
    }

    public string BackgroundMediaSrc
    {
        get => _backgroundMediaSrc;
        // Set only by LoadBackgroundPreview, which raises HasBackground itself because SetProperty
        // does not.
        private set => SetProperty(ref _backgroundMediaSrc, value);
    }

    public bool IsBackgroundVideo
    {
        get => _isBackgroundVideo;
        private set => SetProperty(ref _isBackgroundVideo, value);
    }

    /// <summary>
    /// False only after the catch path, or when the shared background is switched off.
    /// </summary>
    public bool HasBackground => !string.IsNullOrEmpty(BackgroundMediaSrc);

    public void LoadBackgroundPreview()
    {
        try
        {
            FileSettingEntry? entry = null;
            // The widget entry is resolved first. A toggled widget with no file means the sample,
            // and a toggled widget with a file is used directly.
            var widget = _settingsService.GetValue<FileSettingEntry>("WelcomeScreenBackground");
            if (widget != null)
            {
                // Stopping here means the shared background is never consulted once the widget is
                // toggled without a file.
                if (widget.IsToggled && widget.LocalId < 0)
                {
                    BackgroundMediaSrc = BoothBackgroundDefaults.Sample;
                    IsBackgroundVideo  = false;
                    OnPropertyChanged(nameof(HasBackground));
                    return;
                }
                // An untoggled widget, or a missing one, falls through to the shared background.
                if (widget.IsToggled && widget.LocalId >= 0) entry = widget;
            }

            // Fall back to the shared UIDefaultBackground when the widget
            // holds no file of its own. Shared disabled (Toggled false) = none.
            if (entry == null)
            {
                var shared = _settingsService.GetValue<FileSettingEntry>("UIDefaultBackground");
                // A shared entry that exists but is not toggled means no background at all (empty
                // source), not the sample.
                if (shared != null && !shared.IsToggled)
                {
                    BackgroundMediaSrc = ""; IsBackgroundVideo = false;
                    OnPropertyChanged(nameof(HasBackground));
                    return;
                }
                // A shared entry without a local file leaves entry null, which ends in the sample
                // below.
                if (shared != null && shared.IsToggled && shared.LocalId >= 0) entry = shared;
            }

            // Reached when neither the widget nor the shared entry supplies a file, including when
            // both keys are absent.
            if (entry == null)
            {
                BackgroundMediaSrc = BoothBackgroundDefaults.Sample;
                IsBackgroundVideo  = false;
                OnPropertyChanged(nameof(HasBackground));
                return;
            }

            var localEntity = _fileTypeMapper.GetFileProcessorService(entry.Type)?.GetFile(entry.LocalId);
            // A record that can no longer be resolved falls back to the sample rather than to no
            // background.
            if (localEntity == null) { BackgroundMediaSrc = BoothBackgroundDefaults.Sample; IsBackgroundVideo = false; OnPropertyChanged(nameof(HasBackground)); return; }

            // Video is decided by the entry's FileType, not by the MIME type. The MIME type only
            // falls back to mp4 or jpeg when it is missing.
            bool isVideo = entry.Type == FileType.Video;
            var  mime    = localEntity.MimeType ?? (isVideo ? "video/mp4" : "image/jpeg");

            if (isVideo)
            {
                // A file missing from disk falls back to the sample, the same as an unresolved
                // record.
                if (!FileHelper.Exists(localEntity.LocalPath)) { BackgroundMediaSrc = BoothBackgroundDefaults.Sample; IsBackgroundVideo = false; OnPropertyChanged(nameof(HasBackground)); return; }
                // Videos and images are registered under different names, so switching type does
                // not reuse the other slot's name.
                BackgroundMediaSrc = _mediaServer.RegisterFile("bgvid_welcome", localEntity.LocalPath, mime);
                IsBackgroundVideo  = true;
                OnPropertyChanged(nameof(HasBackground));
            }
            else
            {
                if (!FileHelper.Exists(localEntity.LocalPath)) { BackgroundMediaSrc = BoothBackgroundDefaults.Sample; IsBackgroundVideo = false; OnPropertyChanged(nameof(HasBackground)); return; }
                BackgroundMediaSrc = _mediaServer.RegisterFile("bgimg_welcome", localEntity.LocalPath, mime);
                IsBackgroundVideo  = false;
                OnPropertyChanged(nameof(HasBackground));
            }
        }
        catch
        {
            // An exception clears the background entirely, so HasBackground turns false.
            BackgroundMediaSrc = "";
            IsBackgroundVideo  = false;
            OnPropertyChanged(nameof(HasBackground));
        }
    }

    // ── Reset ─────────────────────────────────────────────────────────────────
    public async Task OpenResetModalAsync()
    {
        _telemetry.Log("screen_design_reset_opened", ("tab", "welcome"));
        // The confirm button runs ApplyWelcomeResetAsync. Cancel has no callback, so dismissing
        // changes nothing.
        await _userDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Info,
            _l10n["ResetWelcomeConfirm"], _l10n["ResetToDefaults"],
            _l10n["Reset"], ApplyWelcomeResetAsync,
            _l10n["Cancel"], null);
    }

    private Task ApplyWelcomeResetAsync()
    {
        _telemetry.Log("screen_design_reset_applied", ("tab", "welcome"));

        // CamFillMode is set through its property rather than SetCamFillMode, so the
        // grid-remembering logic does not run and the camera stays off the grid.
        SetCameraPos(-1);
        CamFillMode  = "Cover";
        CamExposure  = "Default";
        CamFsEnabled = true;   // Fullscreen checkbox defaults ON
        // Each Set*Pos call persists its value and raises a full notification of its own.
        SetCtaPos(4);
        CtaSize = "Large";  CtaAlign = "Center";
        // Goes through ApplyCustomTextValue, bypassing the CustomTextValue setter and its
        // telemetry event.
        ApplyCustomTextValue("Touch to Start");
        SetSessionBtnsPos(4);
        SbShowLabels = true; SbShape = "Circle"; SbStyle = "Outline";
        SetGalleryPos(8);
        GalShowLabels = true; GalSize = "Large";
        SetLogoPos(1); LogoSize = "Medium";
        SetDashIconPos(7); DashOpacity = "100";

        // A toggled widget with LocalId -1 is exactly the case LoadBackgroundPreview maps to the
        // sample background.
        _settingsService.SaveSettingAsync("WelcomeScreenBackground", new FileSettingEntry
        { Key = "WelcomeScreenBackground", IsToggled = true, Type = FileType.Image, LocalId = -1, CloudId = "" });
        // Drop back onto the shared global default.
        _settingsService.RemoveSettingAsync("WelcomeBgOpacity");
        // Mirrors the LoadSettings fallback. With the key removed, OnSettingChanged follows the
        // global opacity again.
        _welcomeBgOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
        _settingsService.RemoveSettingAsync("WelcomeLivePreviewOpacity");
        _livePreviewOpacity = 100;
        // Re-resolves the background after the widget entry has been rewritten.
        LoadBackgroundPreview();

        // Refreshes the two opacity fields, which were assigned directly and raised no
        // notification.
        OnPropertyChanged(string.Empty);
        return Task.CompletedTask;
    }

    // ── Position setters ──────────────────────────────────────────────────────
    public void SetCameraPos(int i)      { CameraPos.ActiveIndex = i;      Save("WelcomeCamPos", i);      OnPropertyChanged(string.Empty); }
    /// <summary>
    /// Each position setter updates the model, persists the index and notifies everything, because
    /// visibility flags depend on the indexes. SetCameraPos does not touch _camPosBeforeDisable.
    /// </summary>
    public void SetCtaPos(int i)         { CtaPos.ActiveIndex = i;         Save("WelcomeCtaPos", i);      OnPropertyChanged(string.Empty); }
    public void SetSessionBtnsPos(int i) { SessionBtnsPos.ActiveIndex = i; Save("WelcomeSBPos", i);       OnPropertyChanged(string.Empty); }
    public void SetGalleryPos(int i)     { GalleryPos.ActiveIndex = i;     Save("WelcomeGalleryPos", i);  OnPropertyChanged(string.Empty); }
    public void SetLogoPos(int i)        { LogoPos.ActiveIndex = i;        Save("WelcomeLogoPos", i);     OnPropertyChanged(string.Empty); }
    public void SetDashIconPos(int i)    { DashIconPos.ActiveIndex = i;    Save("WelcomeDashPos", i);     OnPropertyChanged(string.Empty); }

    // ── String field setters ──────────────────────────────────────────────────
    public void SetCamFillMode(string mode)
    {
        CamFillMode = mode;
        // Fit/Fullscreen stretch the camera across the screen and take it off
        // the grid; any other mode restores the remembered grid position.
        bool stretched = mode == "Fullscreen" || mode == "Fit";
        // Example: camera at cell 3, choosing Fit remembers 3 and sets -1. Choosing Fullscreen
        // next finds -1 and keeps 3 remembered. Choosing Cover then restores 3 and clears the
        // memory.
        if (stretched)
        {
            if (CameraPos.ActiveIndex >= 0)
                _camPosBeforeDisable = CameraPos.ActiveIndex;
            CameraPos.ActiveIndex = -1;
            Save("WelcomeCamPos", -1);
        }
        else if (_camPosBeforeDisable >= 0)
        {
            // Restoration happens only when a cell was remembered. A camera that was already off
            // the grid stays at -1.
            CameraPos.ActiveIndex = _camPosBeforeDisable;
            Save("WelcomeCamPos", _camPosBeforeDisable);
            _camPosBeforeDisable = -1;
        }
        // CamFullscreen, CamFit and CamPreviewVisible all changed with the mode, so every property
        // is notified.
        OnPropertyChanged(string.Empty);
    }
    public void SetCamExposure(string mode)       => CamExposure = mode;
    /// <summary>
    /// CamPreviewVisible depends on this flag, so a full notification follows the save.
    /// </summary>
    public void SetCamFsEnabled(bool on)          { CamFsEnabled = on; OnPropertyChanged(string.Empty); }
    public void SetCtaSize(string v)              => CtaSize = v;
    public void SetCtaAlign(string v)             => CtaAlign = v;
    public void SetSbShape(string v)              => SbShape = v;
    public void SetSbStyle(string v)              => SbStyle = v;
    public void SetGalSize(string v)              => GalSize = v;
    public void SetLogoSize(string v)             => LogoSize = v;
    public void SetDashOpacity(string v)          => DashOpacity = v;

    // ── AnyValueChanged → live preview ───────────────────────────────────────
    private static readonly HashSet<string> _mainColorKeys = new()
    {
        "UIColorsBackground", "UIColorsPrimary", "UIColorsSecondary",
        "UIColorsButtonBG",   "UIColorsButtonText", "UIColorsCountdown", "UIColorsTheme"
    };

    private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        // Either background key can change which file applies, because the shared entry is the
        // fallback.
        if (e.Key is "WelcomeScreenBackground" or "UIDefaultBackground")
            LoadBackgroundPreview();

        if (e.Key == "UIDefaultLogo")
            LoadLogoPreview();

        // The theme preview properties are computed on read, so notifying everything is enough to
        // re-render them.
        if (_mainColorKeys.Contains(e.Key))
            OnPropertyChanged(string.Empty);

        // Follow global opacity while this page hasn't its own value.
        if (e.Key == "UIBackgroundOpacity" &&
            !_settingsService.HasSetting("WelcomeBgOpacity"))
        {
            // Copies the global value only while this page has no stored value of its own.
            _welcomeBgOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
            OnPropertyChanged(nameof(WelcomeBgOpacity));
        }

        // Sensor rotation changes the preview orientation.
        if (e.Key == "CameraSensorRotation") OnPropertyChanged(nameof(CamIsPortrait));
    }

    /// <summary>
    /// Telemetry records the key but not the value. Exceptions from the save call are swallowed, so
    /// the in-memory value stays changed even if persisting fails.
    /// </summary>
    private void Save<T>(string key, T value)
    {
        _telemetry?.Log("setting_changed", ("setting_key", key));
        try { _settingsService.SaveSettingAsync(key, value); } catch { }
    }

    /// <summary>
    /// Detaches every handler this class attached, then releases the camera subscription through
    /// CleanupOwnedResources.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _settingsService.AnyValueChanged -= OnSettingChanged;
        if (_preview != null) _preview.CameraChanged -= OnCameraChanged;
        if (_preview != null) _preview.FirstFrameReceived -= OnPreviewFirstFrame;
        CleanupOwnedResources();
    }
}
