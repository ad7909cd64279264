/*
 * Backs the AI effect selection screen by exposing the current event's effects, navigation text,
 * theme colors and background media, all read from the settings service. Text and color properties
 * query settings on every access and fall back to fixed defaults. Background media is resolved
 * once in the constructor and again when a background-related setting changes. Any setting change
 * raises StateChanged so the view can re-read its bindings, and Dispose must be called to drop the
 * settings subscription.
 */
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System.Collections.ObjectModel;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;

public class AIEffectBlazorViewModel : IDisposable
{
    private readonly ISettingsService _settingsService;
    private readonly AiEffectService _effectService;
    private readonly ICaptureFlowNavigator _flow;
    private readonly FileTypeMauiMapper? _fileTypeMapper;
    private readonly BlazorMediaHelperService? _mediaServer;
    private readonly IAppTelemetry _telemetry;

    public event Action? StateChanged;

    /// <summary>
    /// The sample default holds only until the constructor calls LoadBackgroundMedia, which
    /// overwrites it.
    /// </summary>
    public string BackgroundMediaSrc { get; private set; } = BoothBackgroundDefaults.Sample;

    /// <summary>
    /// The file-type mapper and media server are optional and are passed through unchanged to the
    /// background resolver.
    /// </summary>
    public AIEffectBlazorViewModel(
        ISettingsService settingsService,
        AiEffectService effectService,
        ICaptureFlowNavigator flow,
        IAppTelemetry telemetry,
        FileTypeMauiMapper? fileTypeMapper = null,
        BlazorMediaHelperService? mediaServer = null)
    {
        _settingsService = settingsService;
        _effectService = effectService;
        _flow = flow;
        _telemetry = telemetry;
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;
        // The settings service now holds a reference to this instance until Dispose removes the
        // handler.
        _settingsService.AnyValueChanged += OnAnySettingChanged;
        LoadBackgroundMedia();
    }

    /// <summary>
    /// Returns the service's own collection, so effects added or removed there show up without this
    /// view model being involved.
    /// </summary>
    public ObservableCollection<AiEffectCurrentEventViewModel> Effects
        => _effectService.AiEffectsOfCurrentEvent;

    public string GoBackButtonText
        => _settingsService.GetValue<string>("GeneralGoBack") ?? "GO BACK";

    public string AIEffectTitleText
        => _settingsService.GetValue<string>("AIEffectPageTitle") ?? "Select AI Effect";

    /// <summary>
    /// Records the effect count before cancelling so the telemetry reflects what was on offer when
    /// the user backed out.
    /// </summary>
    public void GoBack()
    {
        _telemetry.Event("ai_effect_selection_cancelled");
        _telemetry.Log("ai_effect_selection_cancelled", ("effect_count", Effects.Count));
        _flow.CancelSession();
    }

    #region Theme Colors

    /// <summary>
    /// Any exception from reading or converting the setting is swallowed and turned into null,
    /// which makes every color property fall back to its default.
    /// </summary>
    private ColorSettingEntry? LoadColorEntry(string key)
    {
        try { return _settingsService.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }

    public string BackgroundColor
    {
        get
        {
            var entry = LoadColorEntry("UIColorsBackground");
            return entry?.Color1 ?? "#3E1C96";
        }
    }

    public string PrimaryColor
    {
        get
        {
            var entry = LoadColorEntry("UIColorsPrimary");
            return entry?.Color1 ?? "#B692F6";
        }
    }

    public string SecondaryColor
    {
        get
        {
            var entry = LoadColorEntry("UIColorsSecondary");
            return entry?.Color1 ?? "#F9A8D4";
        }
    }

    /// <summary>
    /// Primary color as CSS value (solid or gradient).
    /// </summary>
    public string PrimaryColorCss
    {
        get
        {
            var entry = LoadColorEntry("UIColorsPrimary");
            if (entry == null) return "#B692F6";
            // A solid fill returns Color1 alone; otherwise Color2 defaults separately, and a
            // radial type gives a circle gradient while every other type gives a 135-degree linear
            // one.
            if (entry.FillType == ColorFillType.Solid)
                return entry.Color1 ?? "#B692F6";

            var c2 = entry.Color2 ?? "#F9A8D4";
            return entry.GradientType == ColorGradientType.Radial
                ? $"radial-gradient(circle, {entry.Color1 ?? "#B692F6"}, {c2})"
                : $"linear-gradient(135deg, {entry.Color1 ?? "#B692F6"}, {c2})";
        }
    }

    public string ButtonTextColor
    {
        get
        {
            var entry = LoadColorEntry("UIColorsButtonText");
            return entry?.Color1 ?? "#FFFFFF";
        }
    }

    /// <summary>
    /// Unlike PrimaryColorCss, any non-solid fill becomes a 135-degree linear gradient, whatever
    /// gradient type is stored.
    /// </summary>
    public string ButtonBgCss
    {
        get
        {
            var entry = LoadColorEntry("UIColorsButtonBG");
            if (entry == null) return "#9E77ED";
            return entry.FillType == ColorFillType.Solid
                ? entry.Color1 ?? "#9E77ED"
                : $"linear-gradient(135deg, {entry.Color1 ?? "#9E77ED"}, {entry.Color2 ?? "#6941C6"})";
        }
    }

    #endregion
    public bool IsBackgroundVideo { get; private set; }
    public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);
    /// <summary>
    /// The setting is an integer percentage, so 20 becomes 0.2, and a missing value also yields
    /// 0.2.
    /// </summary>
    public double BgOpacity
        => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;

    public string BackgroundColorStyle => BuildBackgroundColorStyle();

    private string BuildBackgroundColorStyle()
    {
        var entry = LoadColorEntry("UIColorsBackground");
        if (entry is null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (entry.FillType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType.Solid)
            return entry.Color1 ?? "#3E1C96";
        // The non-radial branch gives no angle, so the CSS default direction applies here.
        return entry.GradientType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorGradientType.Radial
            ? $"radial-gradient(circle, {entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})"
            : $"linear-gradient({entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
    }
    /// <summary>
    /// Both the source and the video flag come from a single resolver result, so they stay
    /// consistent with each other.
    /// </summary>
    private void LoadBackgroundMedia()
    {
        // Resolved via the shared booth background helper.
        var bg = BoothBackgroundResolver.Resolve(
            _settingsService, _fileTypeMapper, _mediaServer,
            "AIEffectScreenBackground");
        BackgroundMediaSrc = bg.Src;
        IsBackgroundVideo = bg.IsVideo;
    }

    private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        // Only these two keys can change the background media, so other keys skip the resolver
        // call.
        if (e.Key == "AIEffectScreenBackground" || e.Key == "UIDefaultBackground")
        {
            LoadBackgroundMedia();
        }
        // Raised for every key, because the color and text properties read settings live and any
        // change may alter what the view shows.
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Removes the handler added in the constructor so the settings service no longer references or
    /// calls this instance.
    /// </summary>
    public void Dispose()
    {
        _settingsService.AnyValueChanged -= OnAnySettingChanged;
    }
}
