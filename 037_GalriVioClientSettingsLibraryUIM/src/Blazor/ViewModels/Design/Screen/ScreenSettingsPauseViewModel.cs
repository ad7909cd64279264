/*
 * Backs the pause-screen designer. It loads the pause layout, texts, background opacity,
 * background preview and logo preview from the settings service and exposes them as bindable
 * properties; each edit is written back through Save, which logs telemetry and ignores save
 * exceptions. The constructor subscribes to AnyValueChanged, so changes to the shared background,
 * logo, theme colours or global opacity refresh the preview, and Dispose removes that handler. The
 * preview style strings are rebuilt from stored colour entries on every read, with fixed fallback
 * colours for missing keys. Reset runs through a confirmation dialog and then reapplies defaults
 * through the normal setters.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System.Text.RegularExpressions;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;

public class ScreenSettingsPauseViewModel : SettingsViewModelBase
{
    /// <summary>
    /// Shared theme colour keys. The preview style properties are computed on each read, so a
    /// change to any of these keys only needs a blanket property notification.
    /// </summary>
    static readonly HashSet<string> _mainColorKeys = new()
    {
        "UIColorsBackground", "UIColorsPrimary", "UIColorsSecondary",
        "UIColorsButtonBG", "UIColorsButtonText", "UIColorsCountdown", "UIColorsTheme"
    };

    private readonly ISettingsService _settingsService;
    private readonly FileTypeMauiMapper _fileTypeMapper;
    private readonly BlazorMediaHelperService _mediaServer;
    private readonly BlazorUserDialogService _userDialogs;
    private readonly SettingsL10n _l10n;
    private readonly IAppTelemetry _telemetry;

    public ScreenSettingsPauseViewModel(
        ISettingsService settingsService,
        FileTypeMauiMapper fileTypeMapper,
        BlazorMediaHelperService mediaServer,
        BlazorUserDialogService userDialogs,
        SettingsL10n l10n,
        IAppTelemetry telemetry) : base(settingsService)
    {
        _settingsService = settingsService;
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;
        _userDialogs = userDialogs;
        _l10n = l10n;
        _telemetry = telemetry;
        // Removed again in Dispose; while subscribed, the settings service holds a reference to
        // this view model and calls into it.
        _settingsService.AnyValueChanged += OnSettingChanged;
    }

    /// <summary>
    /// The base class's reload hook rereads everything through LoadSettings.
    /// </summary>
    protected override void ReloadSettings() => LoadSettings();

    static string DefaultTitleLiteral => PauseScreenDefaults.Title;
    static string DefaultBodyLiteral => PauseScreenDefaults.Message;

    /// <summary>
    /// When true, a missing title or body loads as "", reset writes "", and visually empty body
    /// HTML is stored as "". When false, missing texts fall back to the PauseScreenDefaults
    /// literals. It must be set before LoadSettings to affect loading.
    /// </summary>
    public bool EmptyTextUsesDefault { get; set; }

    public void LoadSettings()
    {
        // An exception part-way through keeps the fields already loaded and skips the previews and
        // the notification.
        try
        {
            // A missing logo position loads as -1 ("Off"), while the initial model value and the
            // reset both use 1.
            LogoPos.ActiveIndex = _settingsService.GetValue<int?>("PauseLogoPos") ?? -1;
            _logoSize = _settingsService.GetValue<string>("PauseLogoSize") ?? "Medium";

            DashIconPos.ActiveIndex = _settingsService.GetValue<int?>("PauseDashPos") ?? 7;
            _dashOpacity = _settingsService.GetValue<string>("PauseDashOpacity") ?? "100";

            ContentPos.ActiveIndex = _settingsService.GetValue<int?>("PauseContentPos") ?? 4;
            _contentAlign = _settingsService.GetValue<string>("PauseContentAlign") ?? "Center";
            // Backing fields are assigned directly, so loading never saves anything back.
            _pauseTitleText = _settingsService.GetValue<string>("PauseTitle") ?? (EmptyTextUsesDefault ? "" : DefaultTitleLiteral);
            _pauseBodyText = _settingsService.GetValue<string>("PauseText") ?? (EmptyTextUsesDefault ? "" : DefaultBodyLiteral);
            // Fallback chain: the pause-specific opacity, then the global UIBackgroundOpacity,
            // then 20. For example, with no pause value and a global value of 35, the result is
            // 35.
            _bgOpacity = _settingsService.GetValue<int?>("PauseBgOpacity") ?? _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;

            LoadBackgroundPreview();
            LoadLogoPreview();
            // An empty name notifies every property. This is needed because the fields above
            // bypassed SetProperty.
            OnPropertyChanged(string.Empty);
        }
        catch { }
    }

    private string _logoMediaSrc = "";
    private bool _logoEnabled = true;

    public string LogoMediaSrc
    {
        get => _logoMediaSrc;
        private set => SetProperty(ref _logoMediaSrc, value);
    }

    public bool HasLogo => !string.IsNullOrEmpty(LogoMediaSrc);

    /// <summary>
    /// Toggle state of the shared default logo.
    /// </summary>
    public bool LogoEnabled
    {
        get => _logoEnabled;
        private set => SetProperty(ref _logoEnabled, value);
    }

    /// <summary>
    /// Reads the shared UIDefaultLogo entry and registers its file with the media helper. Every
    /// exit path notifies HasLogo, because HasLogo is computed and SetProperty only announces
    /// LogoMediaSrc.
    /// </summary>
    public void LoadLogoPreview()
    {
        try
        {
            var entry = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
            // The property pattern is false for a null entry, so a missing entry reads as
            // disabled.
            LogoEnabled = entry is { IsToggled: true };
            // A negative LocalId is treated as "no file chosen", and the preview is cleared.
            if (entry is null || entry.LocalId < 0)
            {
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }
            // The processor is chosen by the entry's file type; a null processor leads to a null
            // file and the cleared preview.
            var processor = _fileTypeMapper.GetFileProcessorService(entry.Type);
            var file = processor?.GetFile(entry.LocalId);
            if (file is null)
            {
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }
            if (!FileHelper.Exists(file.LocalPath))
            {
                // Dangling reference.
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }
            // Files without a MIME type are served as PNG.
            var mimeType = file.MimeType ?? "image/png";
            // The logo is registered under the fixed name "logo_pause", and the returned string
            // becomes the preview source.
            LogoMediaSrc = _mediaServer.RegisterFile("logo_pause", file.LocalPath, mimeType);
            OnPropertyChanged(nameof(HasLogo));
        }
        catch
        {
            LogoMediaSrc = "";
            OnPropertyChanged(nameof(HasLogo));
        }
    }

    // ── Preview theme colors (mirrors app-level color logic) ────────────────────

    public string PreviewContainerStyle => BuildPreviewContainerStyle();

    /// <summary>
    /// No second fallback is passed, so a gradient with no Color2 repeats this fallback. For
    /// example, a Linear entry with Color1 "#111111" gives "linear-gradient(135deg, #111111,
    /// #B692F6)".
    /// </summary>
    public string PreviewPrimaryColor =>
        BuildColorCss("UIColorsPrimary", "#B692F6");

    public string PreviewSecondaryColor =>
        BuildColorCss("UIColorsSecondary", "#F9A8D4");

    /// <summary>Countdown/timer color (Color1 only).</summary>
    public string PreviewCountdownColor =>
        LoadColorEntry("UIColorsCountdown")?.Color1 ?? "#F472B6";

    /// <summary>Inline style for the pause-screen CTA button:
    /// background defaults to `#9E77ED` and text to white when the keys are unset.</summary>
    public string PreviewBtnStyle => BuildPreviewBtnStyle();

    private ColorSettingEntry LoadColorEntry(string key)
    {
        try { return _settingsService.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }

    /// <summary>
    /// Builds a CSS fill string matching what the app renders on the pause screen:
    /// Solid  → flat color
    /// Linear → "linear-gradient(135deg, hex1, hex2)"
    /// Radial → "radial-gradient(circle, hex1, hex2)"
    /// </summary>
    private string BuildColorCss(string key, string fallback, string fallback2 = null)
    {
        var entry = LoadColorEntry(key);
        if (entry == null) return fallback;
        if (entry.FillType == ColorFillType.Solid) return entry.Color1 ?? fallback;
        // Second stop: the entry's Color2, then fallback2, then the main fallback.
        var c2 = entry.Color2 ?? fallback2 ?? fallback;
        return entry.GradientType == ColorGradientType.Radial
            ? $"radial-gradient(circle, {entry.Color1 ?? fallback}, {c2})"
            : $"linear-gradient(135deg, {entry.Color1 ?? fallback}, {c2})";
    }

    /// <summary>
    /// Solid → flat Color1; Radial → radial-gradient(Color1, Color2); else → linear-gradient(Color1, Color2).
    /// Default matches the pause screen fallback theme (`#3E1C96`).
    /// </summary>
    private string BuildPreviewContainerStyle()
    {
        // Unlike BuildColorCss, the linear branch here has no angle, and a missing entry gets an
        // ellipse radial gradient.
        var entry = LoadColorEntry("UIColorsBackground");
        string css;
        if (entry == null)
            css = "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        else if (entry.FillType == ColorFillType.Solid)
            css = entry.Color1 ?? "#3E1C96";
        else if (entry.GradientType == ColorGradientType.Radial)
            css = $"radial-gradient(circle, {entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
        else
            css = $"linear-gradient({entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
        // Wrapped as a full CSS declaration, so the result can be bound straight to a style
        // attribute.
        return $"background: {css};";
    }

    private string BuildPreviewBtnStyle()
    {
        // Store keys `UIColorsButtonBG`/`UIColorsButtonText`, defaults `#9E77ED` / white.
        // Non-solid fills render as a linear gradient.
        var bgEntry = LoadColorEntry("UIColorsButtonBG");
        var textEntry = LoadColorEntry("UIColorsButtonText");
        // Only Color1 of the text entry is used; any gradient set for the text is ignored.
        var textColor = textEntry?.Color1 ?? "#FFFFFF";
        if (bgEntry == null)
            return $"background: #9E77ED; color: {textColor};";

        string bg;
        // Every non-solid fill, radial included, becomes a linear gradient, with "#6941C6" as the
        // second stop when Color2 is missing.
        if (bgEntry.FillType != ColorFillType.Solid)
            bg = $"linear-gradient({bgEntry.Color1 ?? "#9E77ED"}, {bgEntry.Color2 ?? "#6941C6"})";
        else
            bg = bgEntry.Color1 ?? "#9E77ED";
        return $"background: {bg}; color: {textColor};";
    }

    /// <summary>
    /// Saves and logs on every assignment, even an unchanged one, because SetProperty's result is
    /// not checked; DashOpacity, ContentAlign, PauseTitleText and BgOpacity behave the same way.
    /// </summary>
    public string LogoSize
    {
        get => _logoSize;
        set
        {
            SetProperty(ref _logoSize, value);
            Save("PauseLogoSize", value);
        }
    }

    public string DashOpacity
    {
        get => _dashOpacity;
        set
        {
            SetProperty(ref _dashOpacity, value);
            Save("PauseDashOpacity", value);
        }
    }

    public string ContentAlign
    {
        get => _contentAlign;
        set
        {
            SetProperty(ref _contentAlign, value);
            Save("PauseContentAlign", value);
        }
    }

    /// <summary>
    /// Unlike the body, the title is saved exactly as given, with no empty-HTML normalisation.
    /// </summary>
    public string PauseTitleText
    {
        get => _pauseTitleText;
        set
        {
            SetProperty(ref _pauseTitleText, value);
            Save("PauseTitle", value);
        }
    }

    public string PauseBodyText
    {
        get => _pauseBodyText;
        set
        {
            // Only the body is normalised. Markup that shows nothing, such as "<p>&nbsp;</p>", is
            // stored as "" so it counts as empty.
            if (EmptyTextUsesDefault && IsVisuallyEmptyHtml(value))
                value = "";
            SetProperty(ref _pauseBodyText, value);
            Save("PauseText", value);
        }
    }

    /// <summary>True when the editor content renders no visible text.</summary>
    public static bool IsVisuallyEmptyHtml(string html)
    {
        if (string.IsNullOrWhiteSpace(html)) return true;
        // Any image tag counts as visible content, even with no text around it.
        if (html.Contains("<img", StringComparison.OrdinalIgnoreCase)) return false;
        // Tags are removed and both the &nbsp; entity and the U+00A0 character become spaces. For
        // example, "<p><br></p>" strips to "" and returns true, while "<img src=x>" returns false
        // before stripping.
        var stripped = Regex.Replace(html, "<[^>]*>", string.Empty)
            .Replace("&nbsp;", " ", StringComparison.OrdinalIgnoreCase)
            .Replace('\u00A0', ' ');
        return string.IsNullOrWhiteSpace(stripped);
    }

    public int BgOpacity
    {
        get => _bgOpacity;
        set
        {
            SetProperty(ref _bgOpacity, value);
            Save("PauseBgOpacity", value);
        }
    }

    /// <summary>
    /// Starts at 20, the same last fallback that LoadSettings uses.
    /// </summary>
    private int _bgOpacity = 20;

    // ── Background zone ─────────────────────────────────────────────────────────
    private string _backgroundMediaSrc = BoothBackgroundDefaults.Sample;
    private bool _isBackgroundVideo;

    public string BackgroundMediaSrc
    {
        get => _backgroundMediaSrc;
        private set => SetProperty(ref _backgroundMediaSrc, value);
    }

    public bool IsBackgroundVideo
    {
        get => _isBackgroundVideo;
        private set => SetProperty(ref _isBackgroundVideo, value);
    }

    /// <summary>
    /// True while the designer should preview a background.
    /// Starts out true because a default sample is assigned.
    /// </summary>
    public bool HasBackground => !string.IsNullOrEmpty(BackgroundMediaSrc);

    /// <summary>
    /// Resolution of the PauseScreenBackground setting is delegated to ScreenBackgroundResolver,
    /// which returns a source and a video flag.
    /// </summary>
    public void LoadBackgroundPreview()
    {
        var bg = ScreenBackgroundResolver.Resolve(
            _settingsService,
            _fileTypeMapper,
            _mediaServer,
            "PauseScreenBackground");

        BackgroundMediaSrc = bg.Src;
        IsBackgroundVideo = bg.IsVideo;
        // HasBackground is computed, so it needs its own notification after the source changes.
        OnPropertyChanged(nameof(HasBackground));
    }

    /// <summary>
    /// Logs the opening, then hands ApplyPauseResetAsync to the dialog service along with the Reset
    /// and Cancel labels.
    /// </summary>
    public async Task OpenResetModalAsync()
    {
        _telemetry.Log("screen_design_reset_opened", ("tab", "pause"));
        await _userDialogs.ShowDialogMessageAsync(
            GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Warning,
            _l10n["ResetPauseConfirm"],
            _l10n["ResetToDefaults"],
            _l10n["Reset"],
            ApplyPauseResetAsync,
            _l10n["Cancel"]);
    }

    /// <summary>
    /// Reset goes through the public setters, so each default is persisted and logged like a user
    /// edit.
    /// </summary>
    private Task ApplyPauseResetAsync()
    {
        _telemetry.Log("screen_design_reset_applied", ("tab", "pause"));
        // Layout / style defaults
        SetLogoPos(1);
        // The text values follow the same EmptyTextUsesDefault rule as loading.
        LogoSize = "Medium";
        SetDashIconPos(7);
        DashOpacity = "100";
        SetContentPos(4);
        ContentAlign = "Center";
        PauseTitleText = EmptyTextUsesDefault ? "" : DefaultTitleLiteral;
        PauseBodyText = EmptyTextUsesDefault ? "" : DefaultBodyLiteral;

        // The background is replaced with a toggled-on image entry that has LocalId -1, meaning no
        // file, instead of being removed.
        _settingsService.SaveSettingAsync("PauseScreenBackground", new FileSettingEntry
        {
            Key = "PauseScreenBackground",
            IsToggled = true,
            Type = FileType.Image,
            LocalId = -1,
            CloudId = ""
        });
        // Removing the pause override lets the opacity follow the global value again.
        _settingsService.RemoveSettingAsync("PauseBgOpacity");
        // The field is assigned directly: going through BgOpacity would save PauseBgOpacity again
        // and stop it following the global setting.
        _bgOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
        LoadBackgroundPreview();
        // Announces every property, including the style properties that depend on stored colours.
        OnPropertyChanged(string.Empty);
        return Task.CompletedTask;
    }

    // ── Public setters used by the Blazor designer ───────────────────────────────

    public void SetLogoPos(int i)
    {
        // WelcomePositionModel raises no change events, so each position setter persists the index
        // and then notifies every property.
        LogoPos.ActiveIndex = i;
        Save("PauseLogoPos", i);
        OnPropertyChanged(string.Empty);
    }

    public void SetDashIconPos(int i)
    {
        DashIconPos.ActiveIndex = i;
        Save("PauseDashPos", i);
        OnPropertyChanged(string.Empty);
    }

    public void SetContentPos(int i)
    {
        ContentPos.ActiveIndex = i;
        Save("PauseContentPos", i);
        OnPropertyChanged(string.Empty);
    }

    public void SetLogoSize(string v) => LogoSize = v;
    public void SetDashOpacity(string v) => DashOpacity = v;
    public void SetContentAlign(string v) => ContentAlign = v;

    /// <summary>
    /// The initial indexes 1, 7 and 4 match the values written by reset.
    /// </summary>
    public WelcomePositionModel LogoPos { get; } = new(1);
    private string _logoSize = "Medium";

    public WelcomePositionModel DashIconPos { get; } = new(7);
    private string _dashOpacity = "100";

    public WelcomePositionModel ContentPos { get; } = new(4);
    private string _contentAlign = "Center";

    private string _pauseTitleText = "";
    private string _pauseBodyText = "";

    /// <summary>
    /// Refreshes only the parts of the preview that depend on the changed key.
    /// </summary>
    private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key is "PauseScreenBackground" or "UIDefaultBackground")
            LoadBackgroundPreview();

        if (e.Key == "UIDefaultLogo")
            LoadLogoPreview();

        if (_mainColorKeys.Contains(e.Key))
            OnPropertyChanged(string.Empty);

        // Keep BgOpacity in sync only when pause-specific opacity hasn't been overridden
        if (e.Key == "UIBackgroundOpacity" && !_settingsService.HasSetting("PauseBgOpacity"))
        {
            // The field is assigned directly, so following the global value never writes a
            // pause-specific override.
            _bgOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
            OnPropertyChanged(nameof(BgOpacity));
        }

    }

    /// <summary>
    /// The save task is not awaited: only exceptions thrown synchronously reach the catch, and the
    /// call returns before the value is stored.
    /// </summary>
    private void Save<T>(string key, T value)
    {
        _telemetry?.Log("setting_changed", ("setting_key", key));
        try { _settingsService.SaveSettingAsync(key, value); } catch { }
    }

    /// <summary>
    /// Unsubscribes so the settings service no longer calls into a disposed view model.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _settingsService.AnyValueChanged -= OnSettingChanged;
    }
}
