/*
 * Backs the face-swap gallery selection screen. It exposes the current event's galleries, supplies
 * mosaic image ids for each gallery, and builds title text, colour CSS and background media from
 * settings. Selecting a gallery records telemetry and passes the id to the shared session
 * selection. Going back records a cancellation and clears the session through the session manager.
 * OnLoaded asks the gallery service to update its current-gallery popup. The constructor
 * subscribes to settings changes and loads the background once, every change raises StateChanged,
 * and Dispose removes the subscription.
 */
using System.Collections.ObjectModel;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FileManagementLibrary;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.UserDataLibrary.Core.Interfaces;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.SessionManagementLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Services;
using Microsoft.AspNetCore.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;

public class FaceSwapGalleriesBlazorViewModel : IDisposable
{
    /// <summary>
    /// Raised after every settings change, with no arguments; the colour and text properties read
    /// settings on each access, so a re-render shows current values.
    /// </summary>
    public event Action? StateChanged;
    readonly ISettingsService                      _settingsService;
    readonly FaceSwapGalleryService                _faceSwapGalleryService;
    readonly FaceSwapTargetService                 _faceSwapTargetService;
    readonly SessionManagerService                 _sessionManagerService;
    readonly FaceSwapSessionSelection              _selection;
    readonly FileTypeMauiMapper?                    _fileTypeMapper;
    readonly BlazorMediaHelperService?             _mediaServer;
    readonly IAppTelemetry                         _telemetry;
    readonly IGuestContentTexts                    _texts;

    /// <summary>
    /// Replaced during construction by the resolver's result for the galleries screen key.
    /// </summary>
    public string BackgroundMediaSrc { get; private set; } = BoothBackgroundDefaults.Sample;

    public FaceSwapGalleriesBlazorViewModel(
        ISettingsService                      settingsService,
        FaceSwapGalleryService                faceSwapGalleryService,
        FaceSwapTargetService                 faceSwapTargetService,
        SessionManagerService                 sessionManagerService,
        FaceSwapSessionSelection              selection,
        IAppTelemetry                         telemetry,
        IGuestContentTexts                    texts,
        FileTypeMauiMapper?                   fileTypeMapper     = null,
        BlazorMediaHelperService?             mediaServer        = null)
    {
        _settingsService                  = settingsService;
        _faceSwapGalleryService           = faceSwapGalleryService;
        _faceSwapTargetService            = faceSwapTargetService;
        _sessionManagerService            = sessionManagerService;
        _selection                        = selection;
        _telemetry                        = telemetry;
        _texts                            = texts;
        _fileTypeMapper                   = fileTypeMapper;
        _mediaServer                      = mediaServer;

        // The settings service holds this instance through the handler until Dispose unsubscribes
        // it.
        _settingsService.AnyValueChanged   += OnAnySettingChanged;

        LoadBackgroundMedia();
    }

    /// <summary>
    /// Reads the gallery service's property on each access; no copy is made here.
    /// </summary>
    public ObservableCollection<FaceSwapGalleryCurrentViewModel> Galleries => _faceSwapGalleryService.GalleriesOfCurrentEvent;

    public string GoBackButtonText => _settingsService.GetValue<string>("GeneralGoBack") ?? "GO BACK";
    public string TitleText
    {
        get
        {
            // A non-empty setting wins. Null or empty falls through to the guest text for
            // SelectFaceSwapGallery, so this title has no literal fallback of its own.
            var title = _settingsService.GetValue<string>("FaceSwapGalleriesPageTitle");
            if (!string.IsNullOrEmpty(title)) return title;
            return _texts.Get("SelectFaceSwapGallery");
        }
    }

    /// <summary>
    /// With no count given, at most 4 ids are requested. A null result from the target service
    /// becomes a new empty list, so callers can iterate without a null check.
    /// </summary>
    public List<int> GetMosaicImageLocalIds(int galleryLocalId, int maxCount = 4) =>
        _faceSwapTargetService.GetMosaicImageLocalIds(galleryLocalId, maxCount) ?? new List<int>();

    public void CardClick(int localId)
    {
        _telemetry.Event("faceswap_gallery_selected");
        // Logged before the selection, so gallery_count reflects the collection at click time.
        _telemetry.Log("faceswap_gallery_selected", ("gallery_count", Galleries.Count));
        _selection.SelectGallery(localId);
    }

    public void GoBack()
    {
        _telemetry.Event("faceswap_gallery_selection_cancelled");
        _telemetry.Log("faceswap_gallery_selection_cancelled", ("gallery_count", Galleries.Count));
        // Unlike the target screen, which calls SessionManagerService.GoBack, this clears the
        // session; both flags are fixed values.
        _sessionManagerService.ClearSession(true, false);
    }

    /// <summary>
    /// Its (object?, EventArgs) signature lets it attach directly as an event handler; sender and
    /// arguments are ignored.
    /// </summary>
    public void OnLoaded(object? sender, EventArgs e)
    {
        _faceSwapGalleryService.RequestUpdateCurrentGalleryPopup();
    }

    // ── Shared UI colors ───────────────────────────────────────────
    ColorSettingEntry? LoadColorEntry(string key)
    {
        // Any failure while reading or converting the setting is treated as unset, so each colour
        // property uses its literal fallback instead of throwing.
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
            // Example: a non-solid, non-radial entry with both colours set gives
            // linear-gradient(135deg, <Color1>, <Color2>); a missing Color2 is replaced with
            // #F9A8D4.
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
            // Example: a gradient entry with only Color1 set gives linear-gradient(135deg,
            // <Color1>, #6941C6); GradientType is ignored here.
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
    /// A stored 50 gives 0.5, and a missing value gives 20 / 100.0 = 0.2; the 100.0 divisor keeps
    /// the result fractional.
    /// </summary>
    public double BgOpacity            => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;
    public string BackgroundColorStyle => BuildBackgroundColorStyle();

    string BuildBackgroundColorStyle()
    {
        var e = LoadColorEntry("UIColorsBackground");
        // A linear gradient here carries no angle, so CSS renders it top to bottom, unlike the
        // 135deg button and primary gradients.
        if (e is null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (e.FillType == ColorFillType.Solid) return e.Color1 ?? "#3E1C96";
        var c1 = e.Color1 ?? "#3E1C96"; var c2 = e.Color2 ?? "#0C0A1D";
        return e.GradientType == ColorGradientType.Radial
            ? $"radial-gradient(circle, {c1}, {c2})"
            : $"linear-gradient({c1}, {c2})";
    }

    private void LoadBackgroundMedia()
    {
        // Uses the galleries screen's own key; the optional mapper and media server are forwarded
        // even when null.
        var bg = BoothBackgroundResolver.Resolve(
            _settingsService, _fileTypeMapper, _mediaServer, "FaceSwapGalleriesScreenBackground");
        BackgroundMediaSrc = bg.Src;
        IsBackgroundVideo  = bg.IsVideo;
    }

    void OnAnySettingChanged(object? _, SettingValueChangedEventArgs e)
    {
        // Media is reloaded only for these keys, because the source and video flag are stored
        // fields that would otherwise stay stale.
        if (e.Key == "FaceSwapGalleriesScreenBackground" || e.Key == "UIDefaultBackground")
        {
            LoadBackgroundMedia();
        }

        StateChanged?.Invoke();
    }

    /// <summary>
    /// Detaches the handler added in the constructor, so later settings changes no longer reach
    /// this instance.
    /// </summary>
    public void Dispose() => _settingsService.AnyValueChanged -= OnAnySettingChanged;
}
