/*
 * Backs the sharing-screen design tab of screen settings. It reads positions, visibility toggles,
 * sizes and shapes from the settings service into fields, and exposes them as bindable properties
 * whose setters write each change back under its own key. It also builds CSS strings and served
 * media sources for a live preview. LoadSettings fills the fields and then resolves the logo and
 * background files into registered sources. The constructor subscribes to AnyValueChanged so that
 * background, logo, colour and global opacity changes made elsewhere refresh the preview, and
 * Dispose unsubscribes. Reset shows a confirmation dialog and then rewrites every value to its
 * default through the same setters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings;

/// <summary>
/// ViewModel for the Sharing (QR) tab in Screen Settings.
/// </summary>
public class ScreenSettingsSharingDesignViewModel : SettingsViewModelBase
{
    /// <summary>
    /// Settings store shared by every part of the class: LoadSettings reads it, Save writes to it,
    /// and OnSettingChanged listens to it through AnyValueChanged.
    /// </summary>
    private readonly ISettingsService                     _settingsService;
    /// <summary>
    /// Maps a stored file Type to a processor that looks a file up by its LocalId; a null processor
    /// or file is treated as "no file".
    /// </summary>
    private readonly FileTypeMauiMapper                   _fileTypeMapper;
    /// <summary>
    /// Registers a local file path under a fixed name and returns the string that the preview uses
    /// as its source.
    /// </summary>
    private readonly BlazorMediaHelperService             _mediaServer;
    private readonly BlazorUserDialogService              _userDialogs;
    private readonly SettingsL10n                         _l10n;
    private readonly IAppTelemetry                        _telemetry;

    public ScreenSettingsSharingDesignViewModel(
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
        // This subscription makes the service hold a reference to this instance until Dispose
        // removes the handler; the handler can fire before LoadSettings has run.
        _settingsService.AnyValueChanged += OnSettingChanged;
    }

    /// <summary>
    /// The base class's reload hook runs a full LoadSettings, which re-reads every key and both
    /// previews.
    /// </summary>
    protected override void ReloadSettings() => LoadSettings();

    // =========================================================================
    // Actions
    // =========================================================================

    public WelcomePositionModel ActionsPos { get; } = new(0);
    /// <summary>
    /// Field initializers only hold values until LoadSettings runs, and some load fallbacks differ
    /// from them.
    /// </summary>
    private bool   _showDone        = true;
    private bool   _showUseAgain    = true;
    private bool   _showRetake      = true;
    private bool   _showActionDesc  = true;
    /// <summary>
    /// Shapes and sizes are plain strings that are stored and reloaded as they are; nothing here
    /// checks them against a fixed set.
    /// </summary>
    private string _actionShape     = "Square";

    // =========================================================================
    // Logo
    // =========================================================================

    public WelcomePositionModel LogoPos { get; } = new(1);
    private string _logoSize = "Medium";

    // =========================================================================
    // Results
    // =========================================================================

    public WelcomePositionModel ResultPos { get; } = new(4);
    private string _resultSize = "Large";

    // =========================================================================
    // Sharing Option (Share button)
    // =========================================================================

    public WelcomePositionModel SharingOptPos { get; } = new(2);
    private bool   _showSharingDesc = true;
    private string _sharingShape    = "Square";
    private bool   _showDraw        = true;

    // =========================================================================
    // Gallery Option
    // =========================================================================

    public WelcomePositionModel GalleryPos { get; } = new(8);
    private bool   _showGalleryDesc = true;
    private string _gallerySize     = "Large";

    // =========================================================================
    // QR Code
    // =========================================================================

    public WelcomePositionModel QrPos { get; } = new(5);
    private bool   _showQrDesc = true;
    private string _qrSize     = "Large";

    // =========================================================================
    // Dash Icon
    // =========================================================================

    public WelcomePositionModel DashIconPos { get; } = new(7);
    /// <summary>
    /// Dash opacity is kept as a string such as "100", unlike the integer background opacity.
    /// </summary>
    private string _dashOpacity = "100";

    // =========================================================================
    // Progress
    // =========================================================================

    public WelcomePositionModel ProgressPos { get; } = new(6);

    // =========================================================================
    // Background
    // =========================================================================

    private int    _bgOpacity            = 20;
    /// <summary>
    /// Starts on the sample background so the preview has a source before LoadBackgroundPreview
    /// runs.
    /// </summary>
    private string _backgroundMediaSrc    = BoothBackgroundDefaults.Sample;
    // =========================================================================
    // Load
    // =========================================================================

    public void LoadSettings()
    {
        // An exception from the store stops the load silently. Fields read so far keep their new
        // values, later ones keep their old values, and no change notification is raised.
        try
        {
            // Each read falls back to a default when the store returns null, and the default is
            // not saved back.
            ActionsPos.ActiveIndex = _settingsService.GetValue<int?>("SharingActionsPos") ?? 0;
            _showDone        = _settingsService.GetValue<bool?>("SharingShowDone") ?? true;
            _showUseAgain    = _settingsService.GetValue<bool?>("SharingShowUseAgain") ?? true;
            // Retake visibility is read and saved under RetakeButton, without the Sharing prefix
            // that the other keys carry.
            _showRetake      = _settingsService.GetValue<bool?>("RetakeButton") ?? true;
            _showActionDesc  = _settingsService.GetValue<bool?>("SharingShowActionDesc") ?? true;
            _actionShape     = _settingsService.GetValue<string>("SharingActionShape") ?? "Square";

            // With no stored value the logo position loads as -1, not the 1 used by the field
            // initializer and the reset.
            LogoPos.ActiveIndex = _settingsService.GetValue<int?>("SharingLogoPos") ?? -1;
            _logoSize           = _settingsService.GetValue<string>("SharingLogoSize") ?? "Medium";

            ResultPos.ActiveIndex = _settingsService.GetValue<int?>("SharingResultPos") ?? 4;
            _resultSize           = _settingsService.GetValue<string>("SharingResultSize") ?? "Large";

            SharingOptPos.ActiveIndex = _settingsService.GetValue<int?>("SharingSharingOptPos") ?? 2;
            _showSharingDesc = _settingsService.GetValue<bool?>("SharingShowSharingDesc") ?? true;
            _sharingShape    = _settingsService.GetValue<string>("SharingSharingShape") ?? "Square";
            // A missing SharingShowDraw key loads as false, unlike the true used by the
            // initializer and by the reset.
            _showDraw        = _settingsService.GetValue<bool?>("SharingShowDraw") ?? false;

            GalleryPos.ActiveIndex = _settingsService.GetValue<int?>("SharingGalleryPos") ?? 8;
            _showGalleryDesc = _settingsService.GetValue<bool?>("SharingShowGalleryDesc") ?? true;
            _gallerySize     = _settingsService.GetValue<string>("SharingGallerySize") ?? "Large";

            QrPos.ActiveIndex = _settingsService.GetValue<int?>("SharingQrPos") ?? 5;
            _showQrDesc = _settingsService.GetValue<bool?>("SharingShowQrDesc") ?? true;
            _qrSize     = _settingsService.GetValue<string>("SharingQrSize") ?? "Large";

            DashIconPos.ActiveIndex = _settingsService.GetValue<int?>("SharingDashPos") ?? 7;
            _dashOpacity            = _settingsService.GetValue<string>("SharingDashOpacity") ?? "100";

            ProgressPos.ActiveIndex = _settingsService.GetValue<int?>("SharingProgressPos") ?? 6;

            // Three-step fallback: the sharing-specific value, then the global
            // UIBackgroundOpacity, then 20. For example, no sharing key and a global value of 35
            // gives 35.
            _bgOpacity = _settingsService.GetValue<int?>("SharingBgOpacity") ?? _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
            LoadBackgroundPreview();

            LoadLogoPreview();
            // Both previews are loaded before this line, so one empty-name notification, which
            // means all properties changed, covers the fields and the previews together.
            OnPropertyChanged(string.Empty);
        }
        catch { }
    }

    // =========================================================================
    // Logo preview
    // =========================================================================

    private string _logoMediaSrc   = "";
    /// <summary>
    /// Logo enabled state is tracked apart from HasLogo: a logo file can resolve while its toggle
    /// is off.
    /// </summary>
    private bool   _logoEnabled    = true;

    public string LogoMediaSrc { get => _logoMediaSrc; private set => SetProperty(ref _logoMediaSrc, value); }
    /// <summary>
    /// Derived from LogoMediaSrc and raised by hand, so every path that sets LogoMediaSrc also
    /// notifies HasLogo.
    /// </summary>
    public bool   HasLogo      => !string.IsNullOrEmpty(LogoMediaSrc);
    public bool   LogoEnabled  { get => _logoEnabled; private set => SetProperty(ref _logoEnabled, value); }

    public void LoadLogoPreview()
    {
        try
        {
            var entry = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
            // Set before any file checks, so LogoEnabled can be true while HasLogo ends up false
            // because the file can't be found.
            LogoEnabled = entry != null && entry.IsToggled;

            // A negative LocalId means there is no local file to look up, so the logo source is
            // cleared.
            if (entry == null || entry.LocalId < 0)
            {
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }

            // The null-conditional covers both a missing processor for this Type and a missing
            // file for this id.
            var file = _fileTypeMapper.GetFileProcessorService(entry.Type)?.GetFile(entry.LocalId);
            if (file == null)
            {
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }

            // A file record whose path is no longer on disk is treated like a missing logo rather
            // than served.
            if (!GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(file.LocalPath))
            {
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
                return;
            }

            // Files with no MIME type are served as PNG.
            var mime = file.MimeType ?? "image/png";
            // Each call registers under the same fixed name logo_sharing; the returned string
            // becomes the preview source.
            LogoMediaSrc = _mediaServer.RegisterFile("logo_sharing", file.LocalPath, mime);
            OnPropertyChanged(nameof(HasLogo));
        }
        catch { LogoMediaSrc = ""; OnPropertyChanged(nameof(HasLogo)); }
    }

    // =========================================================================
    // Main Colors preview (UIColors*)
    // =========================================================================

    public string PreviewContainerStyle => BuildPreviewContainerStyle();
    public string PreviewPrimaryColor   => BuildColorCss("UIColorsPrimary", "#B692F6");
    /// <summary>
    /// Secondary, countdown, border and text colours use only Color1 and ignore any gradient
    /// settings on the entry.
    /// </summary>
    public string PreviewSecondaryColor => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";
    public string PreviewCountdownColor => LoadColorEntry("UIColorsCountdown")?.Color1 ?? "#F472B6";
    public string PreviewBtnStyle       => BuildPreviewBtnStyle();
    public string PreviewBtnBgCss       => BuildColorCss("UIColorsButtonBG",  "#9E77ED", "#6941C6");
    public string PreviewBtnBorderColor => LoadColorEntry("UIColorsButtonBG")?.Color1 ?? "#9E77ED";
    public string PreviewBtnTextColor   => LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";

    /// <summary>
    /// Swallows store errors so that a failing entry behaves like a missing one and the caller's
    /// fallback applies.
    /// </summary>
    private ColorSettingEntry? LoadColorEntry(string key)
    {
        try { return _settingsService.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }

    /// <summary>
    /// A missing entry or a Solid fill gives a plain colour; any other fill becomes a gradient that
    /// is radial only for Radial and linear at 135deg otherwise. The second stop falls back from
    /// Color2 to fallback2 to fallback. Example: a linear UIColorsButtonBG with Color1 #111111 and
    /// no Color2 gives linear-gradient(135deg, #111111, #6941C6).
    /// </summary>
    private string BuildColorCss(string key, string fallback, string? fallback2 = null)
    {
        var entry = LoadColorEntry(key);
        if (entry == null) return fallback;
        if (entry.FillType == ColorFillType.Solid)
            return entry.Color1 ?? fallback;
        var c2 = entry.Color2 ?? fallback2 ?? fallback;
        return entry.GradientType == ColorGradientType.Radial
            ? $"radial-gradient(circle, {entry.Color1 ?? fallback}, {c2})"
            : $"linear-gradient(135deg, {entry.Color1 ?? fallback}, {c2})";
    }

    /// <summary>
    /// Same choices as BuildColorCss, but a missing entry gives a fixed radial ellipse and the
    /// linear gradient has no angle, so the CSS default direction of top to bottom applies.
    /// </summary>
    private string BuildPreviewContainerStyle()
    {
        var entry = LoadColorEntry("UIColorsBackground");
        string bg;
        if (entry == null) { bg = "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)"; }
        else if (entry.FillType == ColorFillType.Solid) { bg = entry.Color1 ?? "#3E1C96"; }
        else if (entry.GradientType == ColorGradientType.Radial) { bg = $"radial-gradient(circle, {entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})"; }
        else { bg = $"linear-gradient({entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})"; }
        // Returns a full declaration, such as "background: #3E1C96;", for use as a style attribute
        // rather than a bare colour.
        return $"background: {bg};";
    }

    /// <summary>
    /// For any non-Solid fill the button background is a linear gradient without an angle, even
    /// when GradientType is Radial, unlike PreviewBtnBgCss.
    /// </summary>
    private string BuildPreviewBtnStyle()
    {
        var entry   = LoadColorEntry("UIColorsButtonBG");
        var txtEntry = LoadColorEntry("UIColorsButtonText");
        // Text colour is resolved first so that the fallback background branch below still uses
        // the stored text colour.
        var textCol = txtEntry?.Color1 ?? "#FFFFFF";
        if (entry == null) { return $"background: #9E77ED; color: {textCol};"; }
        var bg = entry.FillType == ColorFillType.Solid ? (entry.Color1 ?? "#9E77ED")
               : $"linear-gradient({entry.Color1 ?? "#9E77ED"}, {entry.Color2 ?? "#6941C6"})";
        return $"background: {bg}; color: {textCol};";
    }

    // =========================================================================
    // Save helpers
    // =========================================================================

    public bool ShowDone        { get => _showDone;        set { SetProperty(ref _showDone, value);           Save("SharingShowDone", value); } }
    public bool ShowUseAgain    { get => _showUseAgain;    set { SetProperty(ref _showUseAgain, value);       Save("SharingShowUseAgain", value); } }
    /// <summary>
    /// Writes RetakeButton, the same unprefixed key that LoadSettings reads.
    /// </summary>
    public bool ShowRetake      { get => _showRetake;      set { SetProperty(ref _showRetake, value);         Save("RetakeButton", value); } }
    public bool ShowActionDesc  { get => _showActionDesc;  set { SetProperty(ref _showActionDesc, value);     Save("SharingShowActionDesc", value); } }
    public string ActionShape   { get => _actionShape;     set { SetProperty(ref _actionShape, value);        Save("SharingActionShape", value); } }

    public string LogoSize      { get => _logoSize;        set { SetProperty(ref _logoSize, value);           Save("SharingLogoSize", value); } }
    public string ResultSize    { get => _resultSize;      set { SetProperty(ref _resultSize, value);         Save("SharingResultSize", value); } }

    public bool ShowSharingDesc { get => _showSharingDesc; set { SetProperty(ref _showSharingDesc, value);    Save("SharingShowSharingDesc", value); } }
    public string SharingShape  { get => _sharingShape;    set { SetProperty(ref _sharingShape, value);       Save("SharingSharingShape", value); } }
    public bool ShowDraw        { get => _showDraw;        set { SetProperty(ref _showDraw, value);           Save("SharingShowDraw", value); } }

    public bool ShowGalleryDesc { get => _showGalleryDesc; set { SetProperty(ref _showGalleryDesc, value);    Save("SharingShowGalleryDesc", value); } }
    public string GallerySize   { get => _gallerySize;     set { SetProperty(ref _gallerySize, value);        Save("SharingGallerySize", value); } }

    public bool ShowQrDesc      { get => _showQrDesc;      set { SetProperty(ref _showQrDesc, value);         Save("SharingShowQrDesc", value); } }
    public string QrSize        { get => _qrSize;          set { SetProperty(ref _qrSize, value);             Save("SharingQrSize", value); } }

    public string DashOpacity   { get => _dashOpacity;     set { SetProperty(ref _dashOpacity, value);        Save("SharingDashOpacity", value); } }

    /// <summary>
    /// Saving SharingBgOpacity makes HasSetting true for that key, and from then on
    /// OnSettingChanged no longer follows the global UIBackgroundOpacity.
    /// </summary>
    public int BgOpacity { get => _bgOpacity; set { SetProperty(ref _bgOpacity, value); Save("SharingBgOpacity", value); } }
    public string BackgroundMediaSrc { get => _backgroundMediaSrc; private set => SetProperty(ref _backgroundMediaSrc, value); }

    /// <summary>
    /// True only after a video background file has been registered; every other path resets it to
    /// false.
    /// </summary>
    private bool _isBackgroundVideo;
    public bool IsBackgroundVideo { get => _isBackgroundVideo; private set => SetProperty(ref _isBackgroundVideo, value); }
    /// <summary>
    /// Derived from BackgroundMediaSrc and raised by hand wherever that source changes.
    /// </summary>
    public bool HasBackground => !string.IsNullOrEmpty(BackgroundMediaSrc);

    /// <summary>
    /// Chooses the background in a fixed order. A sharing override that is toggled on with no file
    /// shows the sample, and one toggled on with a file uses that file. Otherwise a global
    /// background that is toggled off shows nothing, one toggled on with a file uses that file, and
    /// anything else shows the sample. Example: sharing toggled off and global toggled on with
    /// LocalId 3 serves the global file.
    /// </summary>
    public void LoadBackgroundPreview()
    {
        try
        {
            var sharingBg = _settingsService.GetValue<FileSettingEntry>("SharingScreenBackground");
            // Toggled on with a negative LocalId is the stored form of "use the sample"; the reset
            // writes exactly this entry.
            if (sharingBg != null && sharingBg.IsToggled && sharingBg.LocalId < 0)
            {
                BackgroundMediaSrc = BoothBackgroundDefaults.Sample;
                IsBackgroundVideo  = false;
                OnPropertyChanged(nameof(HasBackground));
                return;
            }

            // Check page-specific override first; fall back to global app background
            FileSettingEntry? bgEntry = sharingBg is { IsToggled: true, LocalId: >= 0 }
                ? sharingBg
                : null;

            if (bgEntry == null)
            {
                var globalBg = _settingsService.GetValue<FileSettingEntry>("UIDefaultBackground");
                // Only a global entry that exists and is toggled off blanks the preview; a missing
                // global entry falls through to the sample.
                if (globalBg != null && !globalBg.IsToggled)
                {
                    BackgroundMediaSrc = "";
                    IsBackgroundVideo  = false;
                    OnPropertyChanged(nameof(HasBackground));
                    return;
                }
                if (globalBg is { IsToggled: true, LocalId: >= 0 })
                    bgEntry = globalBg;
            }

            if (bgEntry == null)
            {
                BackgroundMediaSrc = BoothBackgroundDefaults.Sample;
                IsBackgroundVideo  = false;
                OnPropertyChanged(nameof(HasBackground));
                return;
            }

            var bgFile = _fileTypeMapper.GetFileProcessorService(bgEntry.Type)?.GetFile(bgEntry.LocalId);
            // A chosen entry whose file can't be resolved falls back to the sample rather than to
            // nothing.
            if (bgFile == null)
            {
                BackgroundMediaSrc = BoothBackgroundDefaults.Sample;
                IsBackgroundVideo  = false;
                OnPropertyChanged(nameof(HasBackground));
                return;
            }

            // Video is decided by the entry's Type, not by the file's MIME type, and that choice
            // also picks the default MIME type when the file has none.
            var isVideo = bgEntry.Type == GalriVio.UserDataLibrary.Core.Enums.FileType.Video;
            var mime    = bgFile.MimeType ?? (isVideo ? "video/mp4" : "image/jpeg");

            // Both branches check the file is on disk and fall back to the sample if not; they
            // differ only in the registration name (bgvid_sharing or bgimg_sharing) and the video
            // flag.
            if (isVideo)
            {
                if (!GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(bgFile.LocalPath))
                {
                    BackgroundMediaSrc = BoothBackgroundDefaults.Sample;
                    IsBackgroundVideo  = false;
                    OnPropertyChanged(nameof(HasBackground));
                    return;
                }
                BackgroundMediaSrc = _mediaServer.RegisterFile("bgvid_sharing", bgFile.LocalPath, mime);
                IsBackgroundVideo  = true;
                OnPropertyChanged(nameof(HasBackground));
            }
            else
            {
                if (!GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(bgFile.LocalPath))
                {
                    BackgroundMediaSrc = BoothBackgroundDefaults.Sample;
                    IsBackgroundVideo  = false;
                    OnPropertyChanged(nameof(HasBackground));
                    return;
                }
                BackgroundMediaSrc = _mediaServer.RegisterFile("bgimg_sharing", bgFile.LocalPath, mime);
                IsBackgroundVideo  = false;
                OnPropertyChanged(nameof(HasBackground));
            }
        }
        catch
        {
            // Unlike the missing-file paths, an exception clears the background instead of showing
            // the sample, so HasBackground becomes false.
            BackgroundMediaSrc = "";
            IsBackgroundVideo  = false;
            OnPropertyChanged(nameof(HasBackground));
        }
    }

    // Reset
    public async Task OpenResetModalAsync()
    {
        // Logs the open and shows a warning dialog. The reset runs only from the confirm button's
        // callback; Cancel passes no action.
        _telemetry.Log("screen_design_reset_opened", ("tab", "sharing"));
        await _userDialogs.ShowDialogMessageAsync(
            GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Warning,
            _l10n["ResetSharingConfirm"],
            _l10n["ResetToDefaults"],
            _l10n["Reset"],    async () => await ApplySharingResetAsync(),
            _l10n["Cancel"],   null);
    }

    /// <summary>
    /// Defaults are applied through the public setters and Set*Pos methods, so each value is saved
    /// and logged exactly as a user edit would be.
    /// </summary>
    private async Task ApplySharingResetAsync()
    {
        _telemetry.Log("screen_design_reset_applied", ("tab", "sharing"));
        // Each Set*Pos call raises its own blanket notification, and another one follows at the
        // end.
        SetActionsPos(0);
        ShowDone        = true;
        ShowUseAgain    = true;
        ShowRetake      = true;
        ShowActionDesc  = true;
        ActionShape     = "Square";

        SetLogoPos(1);
        LogoSize = "Medium";

        SetResultPos(4);
        ResultSize = "Large";

        SetSharingOptPos(2);
        ShowSharingDesc = true;
        SharingShape    = "Square";
        ShowDraw        = true;

        SetGalleryPos(8);
        ShowGalleryDesc = true;
        GallerySize     = "Large";

        SetQrPos(5);
        ShowQrDesc = true;
        QrSize     = "Large";

        SetDashIconPos(7);
        DashOpacity = "100";

        SetProgressPos(6);

        // Resets the sharing background to "toggled on, no file", which LoadBackgroundPreview maps
        // to the sample.
        _settingsService.SaveSettingAsync("SharingScreenBackground",
            new FileSettingEntry { Key = "SharingScreenBackground", IsToggled = true, Type = GalriVio.UserDataLibrary.Core.Enums.FileType.Image, LocalId = -1, CloudId = "" });
        // Removing the key lets opacity follow the global value again. The field is set directly
        // because the BgOpacity setter would save the key and recreate it.
        _settingsService.RemoveSettingAsync("SharingBgOpacity", false);
        _bgOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
        LoadBackgroundPreview();

        OnPropertyChanged(string.Empty);
        // The body has no other await; this line only keeps the async signature used by the dialog
        // callback.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Position setters assign ActiveIndex on the shared model, save under the position key, and
    /// raise a blanket notification. The dash icon uses the key SharingDashPos.
    /// </summary>
    public void SetActionsPos(int i)    { ActionsPos.ActiveIndex    = i; Save("SharingActionsPos", i);     OnPropertyChanged(string.Empty); }
    public void SetLogoPos(int i)       { LogoPos.ActiveIndex       = i; Save("SharingLogoPos", i);        OnPropertyChanged(string.Empty); }
    public void SetResultPos(int i)     { ResultPos.ActiveIndex     = i; Save("SharingResultPos", i);      OnPropertyChanged(string.Empty); }
    public void SetSharingOptPos(int i) { SharingOptPos.ActiveIndex = i; Save("SharingSharingOptPos", i);  OnPropertyChanged(string.Empty); }
    public void SetGalleryPos(int i)    { GalleryPos.ActiveIndex    = i; Save("SharingGalleryPos", i);     OnPropertyChanged(string.Empty); }
    public void SetQrPos(int i)         { QrPos.ActiveIndex         = i; Save("SharingQrPos", i);          OnPropertyChanged(string.Empty); }
    public void SetDashIconPos(int i)   { DashIconPos.ActiveIndex   = i; Save("SharingDashPos", i);        OnPropertyChanged(string.Empty); }
    public void SetProgressPos(int i)   { ProgressPos.ActiveIndex   = i; Save("SharingProgressPos", i);    OnPropertyChanged(string.Empty); }

    /// <summary>
    /// These forward to the property setters, so they save and log like a direct assignment.
    /// </summary>
    public void SetLogoSize(string v)    => LogoSize    = v;
    public void SetResultSize(string v)  => ResultSize  = v;
    public void SetDashOpacity(string v) => DashOpacity = v;
    public void SetGallerySize(string v) => GallerySize = v;
    public void SetQrSize(string v)      => QrSize      = v;
    public void SetActionShape(string v)  => ActionShape  = v;
    public void SetSharingShape(string v) => SharingShape = v;

    /// <summary>
    /// A change to any of these keys re-reads every computed colour preview through one blanket
    /// notification.
    /// </summary>
    private static readonly HashSet<string> _mainColorKeys = new()
    {
        "UIColorsBackground","UIColorsPrimary","UIColorsSecondary",
        "UIColorsButtonBG","UIColorsButtonText","UIColorsCountdown","UIColorsTheme"
    };

    /// <summary>
    /// The checks are independent ifs rather than an else chain; each listed key matches exactly
    /// one of them.
    /// </summary>
    private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        // Either background key can change the result, because the sharing override falls back to
        // the global background.
        if (e.Key == "SharingScreenBackground" || e.Key == "UIDefaultBackground") LoadBackgroundPreview();
        if (e.Key == "UIDefaultLogo") LoadLogoPreview();
        if (_mainColorKeys.Contains(e.Key)) OnPropertyChanged(string.Empty);
        // The global opacity is followed only while no sharing-specific value is stored. The field
        // is set directly so the sharing key is not recreated.
        if (e.Key == "UIBackgroundOpacity" && !_settingsService.HasSetting("SharingBgOpacity")) { _bgOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20; OnPropertyChanged(nameof(BgOpacity)); }
    }

    /// <summary>
    /// Logs the key first and then starts the save without awaiting it. Only exceptions thrown
    /// before SaveSettingAsync returns are caught here.
    /// </summary>
    private void Save<T>(string key, T value)
    {
        _telemetry?.Log("setting_changed", ("setting_key", key));
        try { _settingsService.SaveSettingAsync(key, value); } catch { }
    }

    public override void Dispose()
    {
        base.Dispose();
        // Removing the handler stops the settings service from calling back into this instance
        // after it is disposed.
        _settingsService.AnyValueChanged -= OnSettingChanged;
    }
}
