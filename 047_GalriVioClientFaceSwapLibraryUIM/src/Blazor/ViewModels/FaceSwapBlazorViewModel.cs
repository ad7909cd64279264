/*
 * Backs the face-swap target selection screen. It exposes the current gallery's targets from the
 * target service, turns colour settings into CSS strings with literal fallbacks, and resolves this
 * screen's background image or video. A card click records telemetry and then passes the id to the
 * shared session selection. The back button records telemetry and then calls the session manager.
 * The constructor subscribes to every settings change and loads the background once; later changes
 * reload the background only for the two background keys, but StateChanged is raised every time.
 * Dispose must be called to drop that subscription.
 */
using System.Collections.ObjectModel;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FileManagementLibrary;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SessionManagementLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Interfaces;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;

public class FaceSwapBlazorViewModel : IDisposable
{
    /// <summary>
    /// Raised after every settings change, with no arguments; the colour and text properties read
    /// settings on each access, so a re-render picks up new values.
    /// </summary>
    public event Action? StateChanged;
    readonly ISettingsService                 _settingsService;
    readonly FaceSwapTargetService            _faceSwapTargetService;
    readonly SessionManagerService            _sessionManagerService;
    readonly FaceSwapSessionSelection         _selection;
    readonly FileTypeMauiMapper?              _fileTypeMapper;
    readonly BlazorMediaHelperService?        _mediaServer;
    readonly IAppTelemetry                    _telemetry;

    /// <summary>
    /// The sample default is replaced during construction by whatever the resolver returns for this
    /// screen's key.
    /// </summary>
    public string BackgroundMediaSrc { get; private set; } = BoothBackgroundDefaults.Sample;

    public FaceSwapBlazorViewModel(
        ISettingsService          settingsService,
        FaceSwapTargetService     faceSwapTargetService,
        SessionManagerService     sessionManagerService,
        FaceSwapSessionSelection  selection,
        IAppTelemetry             telemetry,
        FileTypeMauiMapper?       fileTypeMapper    = null,
        BlazorMediaHelperService? mediaServer       = null)
    {
        _settingsService           = settingsService;
        _faceSwapTargetService     = faceSwapTargetService;
        _sessionManagerService     = sessionManagerService;
        _selection                 = selection;
        _telemetry                 = telemetry;
        _fileTypeMapper            = fileTypeMapper;
        _mediaServer               = mediaServer;

        // From here until Dispose removes the handler, the settings service holds a reference to
        // this instance.
        _settingsService.AnyValueChanged += OnAnySettingChanged;

        LoadBackgroundMedia();
    }

    /// <summary>
    /// Reads the target service's property on each access; no copy is made here.
    /// </summary>
    public ObservableCollection<FaceSwapTargetViewModel> Targets => _faceSwapTargetService.TargetsOfCurrentGallery;

    public string GoBackButtonText     => _settingsService.GetValue<string>("GeneralGoBack")          ?? "GO BACK";
    public string FaceSwapTitleText    => _settingsService.GetValue<string>("FaceSwapPageTitle")      ?? "Select a Photo";

    public void CardClick(int localId)
    {
        // Telemetry is written before the selection, so target_count is the count at the moment of
        // the click.
        _telemetry.Event("faceswap_target_selected");
        _telemetry.Log("faceswap_target_selected", ("target_count", Targets.Count));
        _selection.SelectTargetByJunction(localId);
    }

    public void GoBack()
    {
        _telemetry.Event("faceswap_target_selection_back");
        _telemetry.Log("faceswap_target_selection_back", ("target_count", Targets.Count));
        _sessionManagerService.GoBack();
    }

    ColorSettingEntry? LoadColorEntry(string key)
    {
        // Any exception from reading or converting the setting is swallowed and treated as unset,
        // so every caller falls back to its literal default.
        try { return _settingsService.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }

    public string BackgroundColor    => LoadColorEntry("UIColorsBackground")?.Color1 ?? "#3E1C96";
    public string PrimaryColor       => LoadColorEntry("UIColorsPrimary")?.Color1    ?? "#B692F6";
    public string SecondaryColor     => LoadColorEntry("UIColorsSecondary")?.Color1  ?? "#F9A8D4";

    public string PrimaryColorCss
    {
        get
        {
            // Example: a non-solid entry with GradientType Radial, Color1 set and Color2 null
            // gives radial-gradient(circle, <Color1>, #F9A8D4); any other gradient type gives a
            // 135deg linear gradient.
            var e = LoadColorEntry("UIColorsPrimary");
            if (e is null) return "#B692F6";
            if (e.FillType == ColorFillType.Solid) return e.Color1 ?? "#B692F6";
            var c1 = e.Color1 ?? "#B692F6"; var c2 = e.Color2 ?? "#F9A8D4";
            return e.GradientType == ColorGradientType.Radial
                ? $"radial-gradient(circle, {c1}, {c2})"
                : $"linear-gradient(135deg, {c1}, {c2})";
        }
    }

    public string ButtonTextColor => LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";
    public string ButtonBgCss
    {
        get
        {
            // Unlike PrimaryColorCss, GradientType is not consulted; every non-solid fill becomes
            // a 135deg linear gradient.
            var e = LoadColorEntry("UIColorsButtonBG");
            if (e is null) return "#9E77ED";
            return e.FillType == ColorFillType.Solid
                ? (e.Color1 ?? "#9E77ED")
                : $"linear-gradient(135deg, {e.Color1 ?? "#9E77ED"}, {e.Color2 ?? "#6941C6"})";
        }
    }

    // Default-background media.
    public bool   IsBackgroundVideo    { get; private set; }
    public bool   HasBackgroundMedia   => !string.IsNullOrEmpty(BackgroundMediaSrc);
    /// <summary>
    /// A stored 35 gives 0.35; a missing value falls back to 20, giving 0.2. Dividing by 100.0
    /// prevents integer division from truncating to 0.
    /// </summary>
    public double BgOpacity            => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;
    public string BackgroundColorStyle => BuildBackgroundColorStyle();

    string BuildBackgroundColorStyle()
    {
        var e = LoadColorEntry("UIColorsBackground");
        // A non-radial gradient setting yields linear-gradient with no angle, which CSS draws top
        // to bottom.
        if (e is null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (e.FillType == ColorFillType.Solid) return e.Color1 ?? "#3E1C96";
        var c1 = e.Color1 ?? "#3E1C96"; var c2 = e.Color2 ?? "#0C0A1D";
        return e.GradientType == ColorGradientType.Radial
            ? $"radial-gradient(circle, {c1}, {c2})"
            : $"linear-gradient({c1}, {c2})";
    }

    private void LoadBackgroundMedia()
    {
        // The mapper and media server are passed as injected, which may be null.
        var bg = BoothBackgroundResolver.Resolve(
            _settingsService, _fileTypeMapper, _mediaServer, "FaceSwapScreenBackground");
        BackgroundMediaSrc = bg.Src;
        IsBackgroundVideo  = bg.IsVideo;
    }

    void OnAnySettingChanged(object? _, SettingValueChangedEventArgs e)
    {
        // Only these keys need a reload, because BackgroundMediaSrc and IsBackgroundVideo are
        // stored rather than computed on read.
        if (e.Key == "FaceSwapScreenBackground" || e.Key == "UIDefaultBackground")
        {
            LoadBackgroundMedia();
        }

        StateChanged?.Invoke();
    }

    /// <summary>
    /// Without this, the settings service keeps this instance reachable and keeps calling its
    /// handler.
    /// </summary>
    public void Dispose() => _settingsService.AnyValueChanged -= OnAnySettingChanged;
}
