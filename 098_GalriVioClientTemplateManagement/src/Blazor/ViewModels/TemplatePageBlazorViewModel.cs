/*
 * Backs the template selection page. It picks which template list to show from the selection
 * session's kind, reads colours and texts from settings with fixed fallbacks, and resolves
 * background and logo media into URLs registered with the media server. It also forwards select
 * and cancel actions to the session and records telemetry for them. The constructor subscribes to
 * the session's and the settings service's change events and loads media once. On each change,
 * affected media is reloaded and StateChanged is raised so the page re-renders. Dispose removes
 * both handlers, so the services stop holding a reference to this instance.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.SettingsLibrary;
using GalriVio.Client.TemplateManagementLibrary.Enums;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;

using System.Collections.ObjectModel;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Shared ViewModel for TemplatePage — handles data loading and business logic.
/// </summary>
public class TemplatePageBlazorViewModel : IDisposable
{
    /// <summary>
    /// Builds thumbnail, cover and video stream URLs for templates, keyed by local media id.
    /// </summary>
    private readonly BlazorMediaHelperService _mediaHelper;
    private readonly ITemplateSelectionSession? _selection;
    private readonly TemplateService _templateService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// This is optional. When it is null, no file processor can be found, so the logo stays empty.
    /// </summary>
    private readonly GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers.FileTypeMauiMapper? _fileTypeMapper;
    /// <summary>
    /// Registers local files and returns the URL for them. When it is null, the logo source falls
    /// back to an empty string.
    /// </summary>
    private readonly BlazorMediaHelperService? _mediaServer;
    private readonly IAppTelemetry _telemetry;

    /// <summary>
    /// Raised after every settings change and every session change. Colours and texts are read live
    /// in their getters, so a re-render picks up new values.
    /// </summary>
    public event Action? StateChanged;

    public string LogoMediaSrc { get; private set; } = string.Empty;

    /// <summary>
    /// Holds the sample background until LoadBackgroundMedia replaces it in the constructor.
    /// </summary>
    public string BackgroundMediaSrc { get; private set; } = GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers.BoothBackgroundDefaults.Sample;

    public TemplatePageBlazorViewModel(
        BlazorMediaHelperService mediaHelper,
        TemplateService templateService,
        ISettingsService settingsService,
        IAppTelemetry telemetry,
        GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers.FileTypeMauiMapper? fileTypeMapper = null,
        BlazorMediaHelperService? mediaServer = null,
        ITemplateSelectionSession? selection = null)
    {
        _mediaHelper = mediaHelper;
        _selection = selection;
        _templateService = templateService;
        _settingsService = settingsService;
        _telemetry = telemetry;
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;

        // The session is optional, so the subscription only happens when one was injected. Dispose
        // mirrors this check.
        if (_selection != null)
            _selection.SelectionStateChanged += OnSessionChanged;
        _settingsService.AnyValueChanged += OnAnySettingChanged;

        // Media is loaded here so the first render already has background and logo sources.
        LoadBackgroundMedia();
        LoadLogoMedia();
    }

    public bool LogoEnabled { get; private set; }
    public bool HasLogo => !string.IsNullOrEmpty(LogoMediaSrc);

    /// <summary>
    /// Sets LogoMediaSrc to a registered URL only when the logo toggle is on, it points at a
    /// non-negative local id, and the file exists on disk. Every other outcome, including any
    /// exception, leaves an empty string, so HasLogo is false.
    /// </summary>
    private void LoadLogoMedia()
    {
        try
        {
            var toggle = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
            LogoEnabled = toggle?.IsToggled == true;
            // The null-forgiving toggle! is reached only when LogoEnabled is true, and that
            // requires a non-null toggle.
            if (!LogoEnabled || toggle!.LocalId < 0)
            {
                LogoMediaSrc = string.Empty;
                return;
            }
            // A missing mapper, processor or file all lead to null here, and the check below
            // handles every one of those cases.
            var proc = _fileTypeMapper?.GetFileProcessorService(toggle.Type);
            var file = proc?.GetFile(toggle.LocalId);
            if (file == null || !GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(file.LocalPath))
            {
                LogoMediaSrc = string.Empty;
                return;
            }
            // A file without a MIME type is registered as image/png.
            var mime = file.MimeType ?? "image/png";
            // The file is registered under the fixed key "logo_template_rt" on each reload.
            LogoMediaSrc = _mediaServer?.RegisterFile("logo_template_rt", file.LocalPath, mime) ?? string.Empty;
        }
        catch { LogoMediaSrc = string.Empty; }
    }

    /// <summary>
    /// Picked by the current session kind; without a session it is photo capture. Effect maps
    /// to the GIF template list.
    /// </summary>
    public ObservableCollection<TemplateCurrentEventViewModel> Templates
    {
        get
        {
            // The list is chosen again on every read. VideoPrint maps to the video print list, and
            // Template or any other kind falls through to the photo capture list.
            var kind = _selection?.CurrentKind ?? TemplateSelectionKind.Template;
            return kind switch {
                TemplateSelectionKind.Effect => _templateService.VideoCaptureGifTemplatesOfCurrentEvent,
                TemplateSelectionKind.VideoPrint => _templateService.VideoPrintTemplatesOfCurrentEvent,
                _ => _templateService.PhotoCaptureTemplatesOfCurrentEvent
            };
        }
    }

    /// <summary>
    /// Exceptions from the settings service are swallowed and become null. Each colour getter then
    /// uses its hard-coded default.
    /// </summary>
    private ColorSettingEntry? LoadColorEntry(string key)
    {
        try { return _settingsService.GetValue<ColorSettingEntry>(key); } catch { return null; }
    }

    // --- Single-color properties ---

    public string BackgroundColor => LoadColorEntry("UIColorsBackground")?.Color1 ?? "#3E1C96";

    /// <summary>
    /// Only the second colour of the background entry, or the dark default.
    /// </summary>
    public string BackgroundColor2 => LoadColorEntry("UIColorsBackground")?.Color2 ?? "#0C0A1D";

    public string PrimaryColor => LoadColorEntry("UIColorsPrimary")?.Color1 ?? "#B692F6";

    public string SecondaryColor => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";

    // --- Rich full-CSS properties that support gradient rendering ---

    public string PrimaryColorCss
    {
        get
        {
            // A missing entry gives the default, and a Solid entry gives Color1. Otherwise it
            // builds a radial circle gradient when GradientType is Radial, or a 135° linear one.
            // For example, Color1 "#111111" with Color2 null gives "linear-gradient(135deg,
            // #111111, #F9A8D4)".
            var entry = LoadColorEntry("UIColorsPrimary");
            if (entry is null) return "#B692F6";
            if (entry.FillType == ColorFillType.Solid) return entry.Color1 ?? "#B692F6";
            var c2 = entry.Color2 ?? "#F9A8D4";
            return entry.GradientType == ColorGradientType.Radial
                ? $"radial-gradient(circle, {entry.Color1 ?? "#B692F6"}, {c2})"
                : $"linear-gradient(135deg, {entry.Color1 ?? "#B692F6"}, {c2})";
        }
    }

    public string ButtonTextColor => LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";

    public string ButtonBgCss
    {
        get
        {
            // Unlike PrimaryColorCss, a gradient here is always linear at 135°, whatever
            // GradientType says.
            var entry = LoadColorEntry("UIColorsButtonBG");
            if (entry is null) return "#9E77ED";
            if (entry.FillType == ColorFillType.Solid) return entry.Color1 ?? "#9E77ED";
            var c2 = entry.Color2 ?? "#6941C6";
            return $"linear-gradient(135deg, {entry.Color1 ?? "#9E77ED"}, {c2})";
        }
    }

    // --- Background media properties ---

    public bool IsBackgroundVideo { get; private set; }

    public bool HasBackgroundMedia =>
        !string.IsNullOrEmpty(BackgroundMediaSrc);

    /// <summary>
    /// Turns a stored percentage into a 0 to 1 CSS opacity. 75 gives 0.75, and a missing value
    /// gives 20, which is 0.2.
    /// </summary>
    public double BgOpacity => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;

    /// <summary>Full CSS background string for the body element.</summary>
    public string BackgroundColorStyle => BuildBackgroundColorStyle();

    /// <summary>
    /// With no entry, the result is a radial ellipse from #3E1C96 to #0C0A1D. A Solid entry gives
    /// Color1 alone. A gradient entry gives a radial circle gradient when GradientType is Radial,
    /// or otherwise a linear gradient with no angle, which CSS draws top to bottom.
    /// </summary>
    private string BuildBackgroundColorStyle()
    {
        var entry = LoadColorEntry("UIColorsBackground");
        if (entry is null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (entry.FillType == ColorFillType.Solid) return entry.Color1 ?? "#3E1C96";
        var c1 = entry.Color1 ?? "#3E1C96"; var c2 = entry.Color2 ?? "#0C0A1D";
        return entry.GradientType == ColorGradientType.Radial
            ? $"radial-gradient(circle, {c1}, {c2})"
            : $"linear-gradient({c1}, {c2})";
    }

    private void LoadBackgroundMedia()
    {
        // Resolution is handed to the shared resolver with the "TemplateScreenBackground" key. Its
        // result supplies both the source URL and whether that source is a video.
        var background = GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services.BoothBackgroundResolver.Resolve(
            _settingsService, _fileTypeMapper, _mediaServer, "TemplateScreenBackground");
        BackgroundMediaSrc = background.Src;
        IsBackgroundVideo = background.IsVideo;
    }

    // --- Localized UI strings (loaded from settings) ---

    public string GoBackButtonText => _settingsService.GetValue<string>("GeneralGoBack") ?? "GO BACK";

    public string TemplateTitleText => _settingsService.GetValue<string>("TemplatePageTitle") ?? "Select a Template";

    // --- Template media helpers ---

    public string GetTemplateThumbnailSrc(TemplateCurrentEventViewModel template)
    {
        // Videos show their cover image as the thumbnail, and every other media type shows the
        // full-size media itself.
        if (template.MediaType == MediaType.Video)
            return _mediaHelper.GetVideoCoverSrcFullSize(template.MediaLocalId);
        else
            return _mediaHelper.GetMediaSrcFullSize(template.MediaLocalId);
    }

    public string GetTemplateVideoSrc(TemplateCurrentEventViewModel template)
    {
        // Non-video templates get an empty string, so the page has no stream to play.
        if (template.MediaType != MediaType.Video) return "";
        return _mediaHelper.GetVideoStreamUrl(template.MediaLocalId);
    }

    // --- Actions ---

    public void TemplateClicked(int localId)
    {
        _telemetry.Event("template_selected");
        // The count comes from whichever list Templates currently selects, so it depends on the
        // session kind.
        _telemetry.Log("template_selected", ("template_count", Templates.Count));
        // Without a session, the selection is only recorded in telemetry and goes nowhere else.
        _selection?.SelectTemplate(localId);
    }

    public void GoBack()
    {
        _telemetry.Event("template_selection_cancelled");
        _telemetry.Log("template_selection_cancelled", ("template_count", Templates.Count));
        // Without a session, cancelling only records telemetry.
        _selection?.CancelSelection();
    }

    private void OnSessionChanged(object? _, EventArgs __) => StateChanged?.Invoke();

    /// <summary>
    /// Either background key triggers a reload of the background, and the logo key triggers a
    /// reload of the logo. StateChanged is raised for every key, because colour and text getters
    /// read settings live.
    /// </summary>
    private void OnAnySettingChanged(object? _, SettingValueChangedEventArgs e)
    {
        if (e.Key == "TemplateScreenBackground" || e.Key == "UIDefaultBackground")
            LoadBackgroundMedia();
        if (e.Key == "UIDefaultLogo")
            LoadLogoMedia();
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Detaches from both event sources. The session handler is only removed when a session was
    /// given, matching the constructor.
    /// </summary>
    public void Dispose()
    {
        if (_selection != null)
            _selection.SelectionStateChanged -= OnSessionChanged;
        _settingsService.AnyValueChanged -= OnAnySettingChanged;
    }
}
