/*
 * Backs the AI-video effect selection screen. It exposes the current event's motion list from the
 * video service and reads texts and colors from settings on every property access, falling back to
 * fixed hex defaults. Background media is resolved once in the constructor and again when a
 * matching setting changes. The constructor subscribes to the settings service's change event, and
 * every change then raises StateChanged so the view re-reads its properties. Dispose must be
 * called to detach that handler.
 */
using System;
using System.Collections.ObjectModel;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// ViewModel for the AI-video effect selection page. The AI-video list comes
/// straight from <c>AiMotionVideoService.AiMotionVideosOfCurrentEvent</c>.
/// </summary>
public class AIVideoBlazorViewModel : IDisposable
{
    private readonly ISettingsService _settingsService;
    private readonly AiMotionVideoService _aiMotionVideoService;
    private readonly SessionManagerService _sessionManagerService;
    private readonly FileTypeMauiMapper _fileTypeMapper;
    private readonly BlazorMediaHelperService _mediaServer;
    private readonly IAppTelemetry _telemetry;
    private readonly IGuestContentTexts _texts;

    /// <summary>
    /// Raised after every setting change, whatever the key, so a subscribed view can re-render from
    /// the recomputed properties.
    /// </summary>
    public event Action? StateChanged;

    public AIVideoBlazorViewModel(
        ISettingsService settingsService,
        AiMotionVideoService aiMotionVideoService,
        SessionManagerService sessionManagerService,
        IAppTelemetry telemetry,
        IGuestContentTexts texts,
        FileTypeMauiMapper? fileTypeMapper = null,
        BlazorMediaHelperService? mediaServer = null)
    {
        _settingsService = settingsService;
        _aiMotionVideoService = aiMotionVideoService;
        _sessionManagerService = sessionManagerService;
        _telemetry = telemetry;
        _texts = texts;
        _fileTypeMapper = fileTypeMapper!;
        _mediaServer = mediaServer!;

        // Until Dispose removes this handler, the settings service holds a reference to this
        // instance.
        _settingsService.AnyValueChanged += OnAnySettingChanged;
        // The first resolve replaces the Sample value set by the property initializer.
        LoadBackgroundMedia();
    }

    /// <summary>
    /// Returns the service's own collection rather than a copy, so additions and removals made by
    /// the service show up here directly.
    /// </summary>
    public ObservableCollection<AiMotionVideoCurrentEventViewModel> Motions
        => _aiMotionVideoService.AiMotionVideosOfCurrentEvent;

    // ── Text settings ──

    public string GoBackButtonText => _settingsService.GetValue<string>("GeneralGoBack") ?? "GO BACK";
    /// <summary>
    /// A configured page title wins; otherwise the text comes from the guest-content texts under
    /// its key.
    /// </summary>
    public string AIVideoTitleText => _settingsService.GetValue<string>("AIVideoPageTitle")
        ?? _texts.Get("SelectAIVideoEffect");

    public void GoBack()
    {
        _telemetry.Event("ai_video_effect_selection_back");
        // Records how many motions were offered at the moment the guest left.
        _telemetry.Log("ai_video_effect_selection_back",
            ("motion_count", Motions.Count));
        _sessionManagerService.GoBack();
    }

    // ── Color resolution (mirrors AiEffect) ──

    private ColorSettingEntry? LoadColorEntry(string key)
    {
        // Any exception from reading or converting the entry counts as missing, so callers fall
        // back to their defaults instead of failing.
        try { return _settingsService.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }

    public string BackgroundColor => LoadColorEntry("UIColorsBackground")?.Color1 ?? "#3E1C96";
    public string PrimaryColor => LoadColorEntry("UIColorsPrimary")?.Color1 ?? "#B692F6";
    public string SecondaryColor => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";

    public string PrimaryColorCss
    {
        get
        {
            // A solid fill yields Color1. Any other fill yields a gradient: Radial gives a circle,
            // anything else a 135deg linear gradient. For example, a linear entry with a null
            // Color1 and Color2 "#111111" gives "linear-gradient(135deg, #B692F6, #111111)".
            var entry = LoadColorEntry("UIColorsPrimary");
            if (entry is null) return "#B692F6";
            if (entry.FillType == ColorFillType.Solid)
                return entry.Color1 ?? "#B692F6";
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
            var entry = LoadColorEntry("UIColorsButtonBG");
            if (entry is null) return "#9E77ED";
            // Unlike PrimaryColorCss, every non-solid fill becomes a linear gradient, whatever
            // GradientType holds.
            if (entry.FillType != ColorFillType.Solid)
                return $"linear-gradient(135deg, {entry.Color1 ?? "#9E77ED"}, {entry.Color2 ?? "#6941C6"})";
            return entry.Color1 ?? "#9E77ED";
        }
    }

    public bool IsBackgroundVideo { get; private set; }

    public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);
    /// <summary>
    /// Converts a percentage to a fraction. A missing value uses 20, giving 0.2, and a stored 75
    /// gives 0.75.
    /// </summary>
    public double BgOpacity => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;
    /// <summary>
    /// Rebuilt on every read, so it follows setting changes without any caching.
    /// </summary>
    public string BackgroundColorStyle => BuildBackgroundColorStyle();

    private string BuildBackgroundColorStyle()
    {
        var entry = LoadColorEntry("UIColorsBackground");
        if (entry is null)
            return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (entry.FillType == ColorFillType.Solid)
            return entry.Color1 ?? "#3E1C96";
        if (entry.GradientType == ColorGradientType.Radial)
            return $"radial-gradient(circle, {entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
        // This linear case passes no angle, unlike the 135deg used by the other color properties.
        return $"linear-gradient({entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
    }

    public string BackgroundMediaSrc { get; private set; }
        = BoothBackgroundDefaults.Sample;

    private void LoadBackgroundMedia()
    {
        var bg = BoothBackgroundResolver.Resolve(
            _settingsService, _fileTypeMapper, _mediaServer,
            "AIVideoEffectScreenBackground");
        BackgroundMediaSrc = bg.Src;
        IsBackgroundVideo = bg.IsVideo;
    }

    private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        // Only these two keys re-resolve the background. Other changes need only the notification
        // below, because texts and colors are read fresh on each access.
        if (e.Key == "AIVideoEffectScreenBackground"
            || e.Key == "UIDefaultBackground")
        {
            LoadBackgroundMedia();
        }
        StateChanged?.Invoke();
    }

    public void Dispose()
    {
        // Detaches the handler added in the constructor, so the settings service no longer calls
        // into this instance.
        _settingsService.AnyValueChanged -= OnAnySettingChanged;
    }
}
