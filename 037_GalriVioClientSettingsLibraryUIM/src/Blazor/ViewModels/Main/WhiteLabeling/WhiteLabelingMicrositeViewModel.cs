/*
 * Backs the microsite branding settings screen. It mirrors the stored white-label record into
 * seven color rows, three text fields, a logo and a background, derives fallback values and CSS
 * strings for a live preview, and writes edits back through the white-label service. Every write
 * goes through PersistToWhiteLabel, which loads the record, lets a mutator change a DTO and saves
 * it; RefreshWhiteLabelSnapshot then re-reads the record into cached fields that the preview and
 * media bindings read. LoadSettings has to run to pull stored colors and texts in; until then the
 * rows hold the default palette. Text edits are debounced onto a background task, and media
 * changes may poll up to 30 seconds for a cloud id before saving.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.Client.WhiteLabelingLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;

/// <summary>
/// Hands the optional settings service to SettingsViewModelBase and overrides its ReloadSettings
/// hook to run LoadSettings.
/// </summary>
public class WhiteLabelingMicrositeViewModel : SettingsViewModelBase
{
    private readonly FileTypeMauiMapper _fileTypeMapper;
    private readonly BlazorMediaHelperService _mediaServer;
    private readonly GalriVio.Client.WhiteLabelingLibrary.Services.WhiteLabelService _whiteLabelService;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoService;
    private readonly GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService _settingsService;
    private readonly GalriVio.Client.SettingsLibrary.Services.EventManagementService _eventManagement;
    private readonly GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry _telemetry;

    /// <summary>
    /// Active settings of the record last read by RefreshWhiteLabelSnapshot. It is null when there
    /// is no service, no record or no active settings, and the preview and media bindings read it
    /// instead of querying the service.
    /// </summary>
    private WhiteLabelParameters? _activeWlSnapshot;
    /// <summary>
    /// Managed thread id of the caller currently inside PersistToWhiteLabel, or 0 when no save is
    /// running. OnWhiteLabelChanged compares against it to skip notifications that arrive on the
    /// saving thread during the save.
    /// </summary>
    private int _persistingThreadId;

    public WhiteLabelingMicrositeViewModel(
        FileTypeMauiMapper fileTypeMapper,
        BlazorMediaHelperService mediaServer,
        GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry telemetry,
        GalriVio.Client.WhiteLabelingLibrary.Services.WhiteLabelService? whiteLabelService = null,
        ImageProcessorLocalService? imageService = null,
        GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService? settingsService = null,
        GalriVio.Client.SettingsLibrary.Services.EventManagementService? eventManagement = null,
        IVideoProcessorService? videoService = null)
        : base(settingsService)
    {
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;
        _telemetry = telemetry;
        // The optional services are stored with the null-forgiving operator, so these fields can
        // hold null at runtime despite their types; that is why later code tests them before use.
        _whiteLabelService = whiteLabelService!;
        _imageService = imageService!;
        _videoService = videoService!;
        _settingsService = settingsService!;
        _eventManagement = eventManagement!;

        // Both handlers are removed again in Dispose; until then the services hold a reference to
        // this instance through them.
        if (_whiteLabelService is not null)
            _whiteLabelService.WhiteLabelChanged += OnWhiteLabelChanged;
        if (_eventManagement is not null)
            _eventManagement.CurrentEventChanged += OnCurrentEventChanged;
    }

    private void OnCurrentEventChanged(object? sender, GalriVio.Client.SettingsLibrary.Models.Entities.EventLocalEntity e)
    {
        // An empty property name tells listeners that every property changed, so the URL, event
        // name and title placeholders rebind for the new event.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Re-reads the current record and recomputes the snapshot, the master toggle and the local ids
    /// of logo and background. It raises no change notification itself; callers do that after it.
    /// </summary>
    private void RefreshWhiteLabelSnapshot()
    {
        var entity = _whiteLabelService?.GetCurrent()?.ResponseObject;
        _activeWlSnapshot = entity?.ActiveSettings;
        // The record-level MicrositeEnabled wins; with no record or a null value the active
        // settings' Enabled flag is used, and with neither the toggle reads false.
        _micrositeEnabled = entity?.MicrositeEnabled ?? _activeWlSnapshot?.Enabled ?? false;
        _logoLocalIdSnapshot = ResolveImageLocalId(_activeWlSnapshot?.WebsiteLogo);
        var background = _activeWlSnapshot?.BackgroundMedia;
        // Only a background stored as video is looked up in the video repository; anything else,
        // including no background, goes to the image resolver, which returns -1 for null.
        _backgroundLocalIdSnapshot = background is not null && background.MediaType == MediaType.Video
            ? ResolveVideoLocalId(background)
            : ResolveImageLocalId(background);
    }

    // _eventManagement.CurrentEvent.CloudId
    public string? MicrositeUrl
    {
        get
        {
            // The URL exists only once the current event has a cloud id; with no event service, no
            // current event or an empty id it is null and HasMicrositeUrl is false.
            var cloudId = _eventManagement?.CurrentEvent?.CloudId;
            return string.IsNullOrEmpty(cloudId) ? null : $"https://v3.microsite.example/samplesession/{cloudId}";
        }
    }
    public bool HasMicrositeUrl => !string.IsNullOrEmpty(MicrositeUrl);

    public void LogMicrositePreviewOpened()
        => _telemetry.Log("whitelabel_microsite_preview_opened",
            ("has_microsite_url", (object)HasMicrositeUrl));

    /// <summary>
    /// Opens the microsite URL in the device's default browser. No-op when
    /// the event has no CloudId yet (URL is unknown).
    /// </summary>
    public async System.Threading.Tasks.Task OpenMicrositeAsync()
    {
        var url = MicrositeUrl;
        if (string.IsNullOrEmpty(url)) return;
        try
        {
            // new Uri throws on a malformed string inside the try, so the empty catch absorbs that
            // too and the method never fails outward.
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(url));
        }
        catch { /* no browser / launcher unavailable */ }
    }

    private void OnWhiteLabelChanged(object? sender, WhiteLabelingDtoModel e)
    {
        // Skips notifications arriving on the thread that is inside PersistToWhiteLabel, so the
        // view model does not reload and rebind in the middle of its own save.
        if (_persistingThreadId == Environment.CurrentManagedThreadId) return;
        // The snapshot is refreshed first because both preview loaders read _activeWlSnapshot.
        RefreshWhiteLabelSnapshot();
        LoadBackgroundPreview();
        LoadLogoPreview();
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Read-modify-write of the stored record: fetch the entity, convert it to a DTO, let the
    /// mutator change only its fields, then save the whole DTO so untouched fields keep their
    /// stored values. It quietly does nothing when the service, entity or DTO is missing and
    /// swallows any exception, so callers cannot tell whether the save happened.
    /// </summary>
    private void PersistToWhiteLabel(Action<WhiteLabelingDtoModel> mutator)
    {
        if (_whiteLabelService is null) return;
        // Set before GetCurrent and Save so notifications raised on this thread during them are
        // ignored; finally resets it to 0, including on the early returns.
        _persistingThreadId = Environment.CurrentManagedThreadId;
        try
        {
            var response = _whiteLabelService.GetCurrent();
            var entity = response?.ResponseObject as WhiteLabelingLocalEntity;
            if (entity is null) return;
            var dto = entity.GetDtoModel() as WhiteLabelingDtoModel;
            if (dto is null) return;
            mutator(dto);
            _whiteLabelService.Save(dto);
        }
        catch { /* best effort */ }
        finally { _persistingThreadId = 0; }
    }

    #region Master Toggle

    private bool _micrositeEnabled;
    public bool MicrositeEnabled
    {
        get => _micrositeEnabled;
        set
        {
            // Logs and saves on every assignment, even when the value is unchanged.
            _telemetry.Log("whitelabel_microsite_enabled_toggled",
                ("enabled", (object)value));
            // The backing field is not assigned here; the value is saved and then read back by
            // RefreshWhiteLabelSnapshot, so after a failed save the toggle shows the stored state
            // rather than the requested one.
            PersistToWhiteLabel(dto => dto.MicrositeEnabled = value);
            // Re-read the stored state so the preview switches between
            // branded and default colors immediately.
            RefreshWhiteLabelSnapshot();
            OnPropertyChanged(nameof(MicrositeEnabled));
        }
    }

    #endregion

    #region Server snapshot

    /// <summary>
    /// Copies stored colors into the rows by fixed index: 0 background, 1 primary text, 2 secondary
    /// text, 3 button background, 4 button text, 5 countdown, 6 QR background, the same order
    /// SaveColorRow and SelectTheme use. A null stored color leaves that row as it was, and with no
    /// active settings the rows and texts keep what they held.
    /// </summary>
    public void LoadSettings()
    {
        RefreshWhiteLabelSnapshot();
        var wl = _activeWlSnapshot;
        if (wl is not null)
        {
            ApplyServerColorToRow(0, wl.BackgroundColor);
            ApplyServerColorToRow(1, wl.PrimaryTextColor);
            ApplyServerColorToRow(2, wl.SecondaryTextColor);
            ApplyServerColorToRow(3, wl.ButtonBackgroundColor);
            ApplyServerColorToRow(4, wl.ButtonTextColor);
            ApplyServerColorToRow(5, wl.CountdownColor);
            ApplyServerColorToRow(6, wl.QRBackgroundColor);
            // Backing fields are written instead of the properties so loading does not schedule a
            // debounced save of the values just read.
            _titleText = wl.TitleText ?? string.Empty;
            _copyrightText = wl.CopyrightText ?? string.Empty;
            _companyInfo = wl.CompanyNameText ?? string.Empty;
        }
        // The loaded palette is labelled custom; assigning the property does not re-save the rows
        // the way SelectTheme would.
        SelectedTheme = "custom";
        LoadBackgroundPreview();
        LoadLogoPreview();
        OnPropertyChanged(string.Empty);
    }

    private void ApplyServerColorToRow(int index, ColorSettingEntry? entry)
    {
        if (entry is null) return;
        // The index must be 0 to 6 or the array access throws.
        ColorRows[index].Entry = entry;
    }

    /// <summary>
    /// -1 means no local copy was found; both are recomputed on every RefreshWhiteLabelSnapshot.
    /// </summary>
    private int _logoLocalIdSnapshot = -1;
    private int _backgroundLocalIdSnapshot = -1;

    #endregion

    #region Background Color Section

    // Default palette, used for the initial rows and for the preview while
    // the microsite is not branded.
    private const string DefBg = "#3E1C96";
    private const string DefPrimary = "#B692F6";
    private const string DefSecondary = "#F9A8D4";
    private const string DefBtnBg = "#9E77ED";
    private const string DefBtnText = "#FFFFFF";
    private const string DefCountdown = "#F472B6";

    /// <summary>
    /// The array order is the index contract used throughout this class. The initial entries match
    /// what SelectTheme builds for purple-dream, with the QR row starting on the button-background
    /// colors.
    /// </summary>
    public ColorRowModel[] ColorRows { get; } = new[]
    {
        new ColorRowModel("BackgroundColor", "MicroSiteBackgroundColor")
        {
            Entry = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry
            {
                Color1 = DefBg, Color2 = "#0C0A1D",
                FillType = ColorFillType.Gradient,
                GradientType = ColorGradientType.Radial,
            },
        },
        new ColorRowModel("Primary", "MicroSiteMainTextColor")
        {
            Entry = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry
            {
                Color1 = DefPrimary, Color2 = "#F43F5E",
                FillType = ColorFillType.Solid,
            },
        },
        new ColorRowModel("Secondary", "MicroSiteSecondaryTextColor")
        {
            Entry = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry
            {
                Color1 = DefSecondary, Color2 = "#F79009",
                FillType = ColorFillType.Solid,
            },
        },
        new ColorRowModel("ButtonBG", "MicroSiteButtonBGColor")
        {
            Entry = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry
            {
                Color1 = DefBtnBg, Color2 = "#6941C6",
                FillType = ColorFillType.Gradient,
                GradientType = ColorGradientType.Linear,
            },
        },
        new ColorRowModel("ButtonText", "MicroSiteButtonTextColor")
        {
            Entry = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry
            {
                Color1 = DefBtnText, Color2 = "#E4E7EC",
                FillType = ColorFillType.Solid,
            },
        },
        new ColorRowModel("CountdownColor", "MicroSiteCountdownColor")
        {
            Entry = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry
            {
                Color1 = DefCountdown, Color2 = "#7F56D9",
                FillType = ColorFillType.Solid,
            },
        },
        new ColorRowModel("QRBackgroundColor", "WhiteLabelQRBackgroundColor")
        {
            Entry = new GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry
            {
                Color1 = DefBtnBg, Color2 = "#6941C6",
                FillType = ColorFillType.Gradient,
                GradientType = ColorGradientType.Linear,
            },
        },
    };

    // Set while SelectTheme saves all rows so SaveColorRow skips its
    // per-row refresh and SelectTheme raises a single one at the end.
    private bool _batchingColorRows = false;

    // Popover states: -1 = none open
    private int _openPopoverIndex = -1;

    public int OpenPopoverIndex
    {
        get => _openPopoverIndex;
        set => SetProperty(ref _openPopoverIndex, value);
    }

    public void TogglePopover(int index)
    {
        // Passing the index of the open row closes it, and any other index switches to that row,
        // so at most one popover is open.
        OpenPopoverIndex = OpenPopoverIndex == index ? -1 : index;
        _telemetry.Log("whitelabel_color_popover_toggled",
            ("color_index", (object)index));
    }

    public void ClosePopover()
    {
        _telemetry.Log("whitelabel_color_popover_closed");
        OpenPopoverIndex = -1;
    }

    /// <summary>
    /// Saves one row into its matching DTO field. The switch ignores indexes above 6, but
    /// ColorRows[index] throws first for anything outside 0 to 6.
    /// </summary>
    public void SaveColorRow(int index)
    {
        var row = ColorRows[index];
        PersistToWhiteLabel(dto =>
        {
            switch (index)
            {
                case 0: dto.BackgroundColor = row.Entry; break;
                case 1: dto.PrimaryTextColor = row.Entry; break;
                case 2: dto.SecondaryTextColor = row.Entry; break;
                case 3: dto.ButtonBackgroundColor = row.Entry; break;
                case 4: dto.ButtonTextColor = row.Entry; break;
                case 5: dto.CountdownColor = row.Entry; break;
                case 6: dto.QRBackgroundColor = row.Entry; break;
            }
        });

        // During SelectTheme the caller raises one refresh after the loop.
        if (!_batchingColorRows) OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Refreshes every binding so the preview repaints with the current
    /// color rows.
    /// </summary>
    public void NotifyColorPreview()
    {
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Only logs; saving is done by SaveColorRow and repainting by NotifyColorPreview.
    /// </summary>
    public void LogColorChanged(int index)
    {
        var row = ColorRows[index];
        _telemetry.Log("whitelabel_color_changed",
            ("color_index", (object)index),
            ("fill_type", (object)row.Entry.FillType.ToString()));
    }

    #endregion

    #region Theme selection

    /// <summary>
    /// Starts as purple-dream to match the initial rows; LoadSettings switches it to custom.
    /// </summary>
    private string _selectedTheme = "purple-dream";
    public string SelectedTheme
    {
        get => _selectedTheme;
        set => SetProperty(ref _selectedTheme, value);
    }

    /// <summary>
    /// Replaces all seven rows with a preset palette and saves each one, while "custom" only
    /// rebinds and keeps the current rows. An unknown name lands in the default arm and gets the
    /// purple-dream colors while SelectedTheme keeps the unknown name.
    /// </summary>
    public void SelectTheme(string themeName)
    {
        _telemetry.Log("whitelabel_theme_selected",
            ("theme", (object)themeName));

        // Assigned before the custom check, so the selection is shown in both branches.
        SelectedTheme = themeName;

        if (themeName == "custom")
        {
            OnPropertyChanged(string.Empty);
            return;
        }

        // Theme palettes:
        //   purple-dream  → outer #3E1C96, center #0C0A1D, mainText #B692F6,
        //                  secondary #F9A8D4, btn #9E77ED→#6941C6
        //   ocean-breeze  → navy / sky blue palette
        //   sunset-glow   → red / amber / pink palette
        //   dark-mode     → near-black background with light text
        //   minimal-light → white / slate palette
        var (bg, primary, secondary, btnBg, btnText, countdown) = themeName switch
        {
            "ocean-breeze" => (
                new ColorSettingEntry { Color1 = "#0D3B66", Color2 = "#061220", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                new ColorSettingEntry { Color1 = "#7DD3FC", Color2 = "#0EA5E9", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#67E8F9", Color2 = "#06B6D4", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#38BDF8", Color2 = "#0284C7", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear },
                new ColorSettingEntry { Color1 = DefBtnText, Color2 = "#E0F2FE", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#38BDF8", Color2 = "#0369A1", FillType = ColorFillType.Solid }),
            "sunset-glow" => (
                new ColorSettingEntry { Color1 = "#3D1520", Color2 = "#1A0808", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                new ColorSettingEntry { Color1 = "#FCA5A5", Color2 = "#EF4444", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#FDE68A", Color2 = "#F59E0B", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#FB923C", Color2 = "#DC2626", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear },
                new ColorSettingEntry { Color1 = DefBtnText, Color2 = "#FEF3C7", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#F87171", Color2 = "#FBBF24", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear }),
            "dark-mode" => (
                new ColorSettingEntry { Color1 = "#1E1E1E", Color2 = "#0A0A0A", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                new ColorSettingEntry { Color1 = "#F5F5F5", Color2 = "#A3A3A3", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#A3A3A3", Color2 = "#525252", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#F5F5F5", Color2 = "#D4D4D4", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#0A0A0A", Color2 = "#404040", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#E5E5E5", Color2 = "#A3A3A3", FillType = ColorFillType.Solid }),
            "minimal-light" => (
                new ColorSettingEntry { Color1 = DefBtnText, Color2 = "#F2F4F7", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                new ColorSettingEntry { Color1 = "#1D2939", Color2 = "#475467", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#667085", Color2 = "#344054", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#475467", Color2 = "#1D2939", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear },
                new ColorSettingEntry { Color1 = DefBtnText, Color2 = "#F2F4F7", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = "#344054", Color2 = "#101828", FillType = ColorFillType.Solid }),
            // purple-dream is the default and falls through here.
            _ => (
                new ColorSettingEntry { Color1 = DefBg, Color2 = "#0C0A1D", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                new ColorSettingEntry { Color1 = DefPrimary, Color2 = "#F43F5E", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = DefSecondary, Color2 = "#F79009", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = DefBtnBg, Color2 = "#6941C6", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear },
                new ColorSettingEntry { Color1 = DefBtnText, Color2 = "#E4E7EC", FillType = ColorFillType.Solid },
                new ColorSettingEntry { Color1 = DefCountdown, Color2 = "#7F56D9", FillType = ColorFillType.Solid }),
        };

        ColorRows[0].Entry = bg;
        ColorRows[1].Entry = primary;
        ColorRows[2].Entry = secondary;
        ColorRows[3].Entry = btnBg;
        ColorRows[4].Entry = btnText;
        ColorRows[5].Entry = countdown;
        // The QR row takes the button-background colors through CloneEntry, so rows 3 and 6 start
        // equal but hold separate entries.
        ColorRows[6].Entry = CloneEntry(btnBg);

        // Batching suppresses the seven full refreshes SaveColorRow would raise; finally clears
        // the flag even if a save throws, so later single-row saves refresh again.
        _batchingColorRows = true;
        try
        {
            // Each row is its own read-modify-write, so one theme selection performs seven saves.
            for (int i = 0; i < ColorRows.Length; i++)
                SaveColorRow(i);
        }
        finally
        {
            _batchingColorRows = false;
        }
        OnPropertyChanged(string.Empty);
    }

    #endregion

    #region Reset

    /// <summary>
    /// Restores the purple-dream palette with all rows saved, clears the three texts, and switches
    /// the logo and background toggles off without removing their media, then rebuilds the snapshot
    /// and both previews. The telemetry records the theme as it was before the reset.
    /// </summary>
    public void ResetAll()
    {
        _telemetry.Log("whitelabel_microsite_reset",
            ("selected_theme", (object)SelectedTheme));

        SelectTheme("purple-dream");
        // Backing fields are cleared so no debounce is scheduled; the mutator below saves the
        // empty texts explicitly.
        _titleText = string.Empty;
        _copyrightText = string.Empty;
        _companyInfo = string.Empty;

        PersistToWhiteLabel(dto =>
        {
            dto.TitleText = string.Empty;
            dto.CopyrightText = string.Empty;
            dto.CompanyNameText = string.Empty;
            if (dto.WebsiteLogo != null) dto.WebsiteLogo.IsToggled = false;
            if (dto.BackgroundMedia != null) dto.BackgroundMedia.IsToggled = false;
        });

        RefreshWhiteLabelSnapshot();
        LogoPreviewSrc = null;
        LoadLogoPreview();
        LoadBackgroundPreview();
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Copies the five entry properties the rows use, including LineerGradientAngle, into a new
    /// entry.
    /// </summary>
    private static GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry CloneEntry(GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry e) =>
        new()
        {
            Color1 = e.Color1,
            Color2 = e.Color2,
            FillType = e.FillType,
            GradientType = e.GradientType,
            LineerGradientAngle = e.LineerGradientAngle,
        };

    #endregion

    #region Preview composition
    /// <summary>
    /// Every preview getter below branches on this: with the microsite off they return the default
    /// palette and placeholder texts whatever the rows hold.
    /// </summary>
    private bool PreviewBranded => MicrositeEnabled;

    /// <summary>
    /// Background and logo appear only when branded and the loaders resolved a source for them.
    /// </summary>
    public bool PreviewShowBackground => PreviewBranded && HasBackground;
    public bool PreviewShowLogo => PreviewBranded && HasLogoPreview;

    /// <summary>
    /// The branded value takes only Color1 of the row, and a null Color1 falls back to the default.
    /// </summary>
    public string PreviewButtonColor => !PreviewBranded ? DefBtnBg : (ColorRows[3].Entry.Color1 ?? DefBtnBg);
    public string PreviewButtonTextColor => !PreviewBranded ? DefBtnText : (ColorRows[4].Entry.Color1 ?? DefBtnText);

    // Footer text shown inside the preview's event-page mockup. Falls back
    // to placeholders when unbranded or empty.
    public string PreviewCopyrightText => PreviewBranded && !string.IsNullOrEmpty(CopyrightText) ? CopyrightText : "© 2025 GalriVio";
    public string PreviewCompanyInfo => PreviewBranded && !string.IsNullOrEmpty(CompanyInfo) ? CompanyInfo : "Made by GalriVio";

    public string PreviewContainerStyle
    {
        get
        {
            // Unbranded preview uses the default palette.
            if (!PreviewBranded)
                return $"--preview-bg: {DefBg}; --preview-primary: {DefPrimary}; --preview-secondary: {DefSecondary}; --preview-btn-bg: {DefBtnBg}; --preview-btn-text: {DefBtnText}; --preview-countdown: {DefCountdown}; background: {DefBg};";
            // Only the background row is passed whole to ToCssBackground, with DefBg as its
            // default; the other five variables take Color1 alone, so their Color2 and gradient
            // settings do not reach these variables.
            var bg = GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.ColorSettingExtensions.ToCssBackground(ColorRows[0].Entry, null, defaultColor: DefBg);
            var primary = ColorRows[1].Entry.Color1 ?? DefPrimary;
            var secondary = ColorRows[2].Entry.Color1 ?? DefSecondary;
            var btnBg = ColorRows[3].Entry.Color1 ?? DefBtnBg;
            var btnText = ColorRows[4].Entry.Color1 ?? DefBtnText;
            var countdown = ColorRows[5].Entry.Color1 ?? DefCountdown;
            return $"--preview-bg: {bg}; --preview-primary: {primary}; --preview-secondary: {secondary}; --preview-btn-bg: {btnBg}; --preview-btn-text: {btnText}; --preview-countdown: {countdown}; background: {bg};";
        }
    }

    public string CurrentEventName
    {
        // Empty when there is no event service or current event; the title getters below turn
        // empty into placeholder text.
        get => _eventManagement?.CurrentEvent?.EventName ?? string.Empty;
    }

    /// <summary>
    /// Order of choice is a branded non-empty TitleText, then the current event name, then a fixed
    /// placeholder; unbranded, a typed title is ignored and the event name is shown.
    /// </summary>
    public string PreviewTitle => PreviewBranded && !string.IsNullOrEmpty(TitleText)
        ? TitleText
        : (string.IsNullOrEmpty(CurrentEventName) ? "Event Title" : CurrentEventName);

    public string TitlePlaceholder => string.IsNullOrEmpty(CurrentEventName) ? "Event Name" : CurrentEventName;

    // Text colors fall back to the default palette when unbranded or unset.
    public string PreviewPrimaryColor => !PreviewBranded ? DefPrimary : (ColorRows[1].Entry.Color1 ?? DefPrimary);
    public string PreviewSecondaryColor => !PreviewBranded ? DefSecondary : (ColorRows[2].Entry.Color1 ?? DefSecondary);
    public string PreviewCountdownColor => !PreviewBranded ? DefCountdown : (ColorRows[5].Entry.Color1 ?? DefCountdown);

    public string PreviewBtnStyle
    {
        get
        {
            // Unbranded preview paints the default button colors.
            if (!PreviewBranded)
                return $"background: {DefBtnBg}; color: {DefBtnText};";
            // Unlike PreviewButtonColor, the branded style passes the whole button-background
            // entry to ToCssBackground rather than only Color1.
            var entry = ColorRows[3].Entry;
            var text = ColorRows[4].Entry.Color1 ?? DefBtnText;
            var bg = GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.ColorSettingExtensions.ToCssBackground(entry, null, defaultColor: DefBtnBg);
            return $"background: {bg}; color: {text};";
        }
    }

    public string PreviewQrBackground
    {
        get => !PreviewBranded
            ? DefBtnBg
            : GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.ColorSettingExtensions.ToCssBackground(ColorRows[6].Entry, null, defaultColor: DefBtnBg);
    }
    #endregion

    #region Text Fields

    // The preview binds to the fields directly; saving is debounced by 500ms
    // so consecutive keystrokes result in a single save.
    private System.Threading.CancellationTokenSource? _textDebounceCts;

    /// <summary>
    /// Each call cancels the previous pending save and starts a new 500 ms delay on the thread
    /// pool, so only the last call in a burst reaches the save. The save reads all three backing
    /// fields at that moment, storing their latest values. Example: five keystrokes 100 ms apart
    /// cancel four delays and save once, 500 ms after the last key.
    /// </summary>
    private void ScheduleTextPersist()
    {
        _textDebounceCts?.Cancel();
        _textDebounceCts = new System.Threading.CancellationTokenSource();
        var token = _textDebounceCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                // When the token fires, Task.Delay throws TaskCanceledException, which the
                // OperationCanceledException catch below absorbs.
                await Task.Delay(500, token);
                // Covers cancellation arriving after the delay finished but before the save
                // starts.
                if (token.IsCancellationRequested) return;
                // This save runs on a thread-pool thread, so only notifications raised on that
                // thread during it are skipped.
                PersistToWhiteLabel(dto =>
                {
                    dto.TitleText = _titleText;
                    dto.CopyrightText = _copyrightText;
                    dto.CompanyNameText = _companyInfo;
                });
                _telemetry.Log("whitelabel_microsite_text_changed",
                    ("has_title", (object)!string.IsNullOrEmpty(_titleText)),
                    ("has_copyright", (object)!string.IsNullOrEmpty(_copyrightText)),
                    ("has_company", (object)!string.IsNullOrEmpty(_companyInfo)));
            }
            catch (OperationCanceledException) { }
        });
    }

    private string _titleText = "";
    public string TitleText
    {
        get => _titleText;
        set
        {
            // SetProperty returns true only when the value differs, so assigning the same text
            // neither notifies nor schedules a save.
            if (SetProperty(ref _titleText, value))
                ScheduleTextPersist();
        }
    }

    private string _copyrightText = "";
    public string CopyrightText
    {
        get => _copyrightText;
        set
        {
            if (SetProperty(ref _copyrightText, value))
                ScheduleTextPersist();
        }
    }

    private string _companyInfo = "";
    public string CompanyInfo
    {
        get => _companyInfo;
        set
        {
            if (SetProperty(ref _companyInfo, value))
                ScheduleTextPersist();
        }
    }

    #endregion

    #region Media / File Picker bindings (MicroSite)

    private GalriVio.UserDataLibrary.Core.Models.WhiteLabelParameters? ActiveWl
    {
        get => _activeWlSnapshot;
    }

    public int MicroSiteLogoLocalId => _logoLocalIdSnapshot;
    /// <summary>
    /// Toggle flags read the stored media record, not the resolved preview, so a toggle can be on
    /// while no preview source exists.
    /// </summary>
    public bool MicroSiteLogoToggled => ActiveWl?.WebsiteLogo?.IsToggled ?? false;
    public int BackgroundLocalId => _backgroundLocalIdSnapshot;
    public bool BackgroundToggled => ActiveWl?.BackgroundMedia?.IsToggled ?? false;
    /// <summary>
    /// Anything not stored as video, including no background, opens the picker in image mode.
    /// </summary>
    public FileType BackgroundInitialFileType =>
        ActiveWl?.BackgroundMedia?.MediaType == MediaType.Video ? FileType.Video : FileType.Image;

    /// <summary>
    /// Maps a stored cloud id to the id of its local image copy, returning -1 for null media, an
    /// empty cloud id, a missing service, an unsuccessful lookup or any exception.
    /// </summary>
    private int ResolveImageLocalId(MediaInfoDtoModel? media)
    {
        if (media is null || string.IsNullOrEmpty(media.CloudId) || _imageService is null) return -1;
        try
        {
            var response = _imageService.Repository.GetByCloudId(media.CloudId);
            return response?.Success == true && response.ResponseObject != null
                ? response.ResponseObject.LocalId : -1;
        }
        catch { return -1; }
    }

    /// <summary>
    /// Same lookup as ResolveImageLocalId, against the video repository.
    /// </summary>
    private int ResolveVideoLocalId(MediaInfoDtoModel? media)
    {
        if (media is null || string.IsNullOrEmpty(media.CloudId) || _videoService is null) return -1;
        try
        {
            var response = _videoService.Repository.GetByCloudId(media.CloudId);
            return response?.Success == true && response.ResponseObject != null
                ? response.ResponseObject.LocalId : -1;
        }
        catch { return -1; }
    }

    public async Task OnMicroSiteLogoChangedAsync(FileSettingEntry? entry)
    {
        _telemetry.Log("whitelabel_microsite_logo_changed",
            ("is_toggled", (object)(entry?.IsToggled ?? false)));
        // Shows the picked logo at once from its local id, which must be above 0, before
        // BridgeMediaAsync possibly waits for a cloud id; its later LoadLogoPreview recomputes the
        // source from the stored record and clears it if no cloud id was stored.
        LogoPreviewSrc = (entry?.IsToggled ?? false) && entry.LocalId > 0
            ? _mediaServer.GetMediaSrc(entry.LocalId, MediaType.Image)
            : null;
        await BridgeMediaAsync(entry, (dto, mediaInfo) =>
        {
            dto.WebsiteLogo = mediaInfo;
        });
    }

    public async Task OnMicroSiteBackgroundChangedAsync(FileSettingEntry? entry)
    {
        _telemetry.Log("whitelabel_microsite_background_changed",
            ("is_toggled", (object)(entry?.IsToggled ?? false)),
            ("media_type", (object)(entry?.Type.ToString() ?? "")));
        // No immediate preview is set here, so the background preview changes only after
        // BridgeMediaAsync saves and reloads.
        await BridgeMediaAsync(entry, (dto, mediaInfo) =>
        {
            dto.BackgroundMedia = mediaInfo;
        });
    }

    /// <summary>
    /// Turns a picker entry into a media record on the stored white-label record, with apply
    /// choosing the target field. Nothing is saved when the entry or the white-label service is
    /// null.
    /// </summary>
    private async Task BridgeMediaAsync(FileSettingEntry? entry, Action<WhiteLabelingDtoModel, MediaInfoDtoModel> apply)
    {
        if (entry is null || _whiteLabelService is null) return;

        var cloudId = entry.CloudId ?? string.Empty;
        // With no CloudId yet, polls the image repository (the video repository for a video) once
        // per second for up to 30 seconds until the item has one. If none appears, an empty
        // CloudId is saved and the telemetry below records success as false.
        var isVideo = entry.Type == FileType.Video;
        // Polling needs a LocalId of 0 or more and the matching service; otherwise an existing or
        // empty cloud id goes straight to the save.
        if (string.IsNullOrEmpty(cloudId) && entry.LocalId >= 0 && (isVideo ? _videoService is not null : _imageService is not null))
        {
            // The deadline is measured in UTC, so daylight-saving shifts in local time do not
            // stretch or shorten the 30 seconds.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < deadline)
            {
                var itemCloudId = isVideo
                    ? _videoService.Repository.GetById(entry.LocalId)?.CloudId
                    : _imageService.Repository.GetById(entry.LocalId)?.CloudId;
                if (!string.IsNullOrEmpty(itemCloudId))
                {
                    cloudId = itemCloudId;
                    break;
                }
                await Task.Delay(1000);
            }
        }

        _telemetry.Log("whitelabel_media_upload_result",
            ("surface", (object)"microsite"),
            ("success", (object)(!string.IsNullOrEmpty(cloudId))),
            ("media_type", (object)entry.Type.ToString()),
            ("is_toggled", (object)entry.IsToggled));

        // A new record replaces the whole media field, carrying over only the cloud id, toggle and
        // media type.
        var media = new MediaInfoDtoModel
        {
            CloudId = cloudId,
            IsToggled = entry.IsToggled,
            MediaType = entry.Type == FileType.Video ? MediaType.Video : MediaType.Image,
        };

        // Order matters: save, re-read the snapshot, rebuild both previews from it, then rebind
        // everything.
        PersistToWhiteLabel(dto => apply(dto, media));
        RefreshWhiteLabelSnapshot();
        LoadLogoPreview();
        LoadBackgroundPreview();
        OnPropertyChanged(string.Empty);
    }
    #endregion

    #region Logo Preview
    private string? _logoPreviewSrc;
    public string? LogoPreviewSrc
    {
        get => _logoPreviewSrc;
        private set => SetProperty(ref _logoPreviewSrc, value);
    }

    public bool HasLogoPreview => !string.IsNullOrEmpty(LogoPreviewSrc);

    /// <summary>
    /// Clears the source first, so every early return and failure leave no logo shown. Only a
    /// toggled logo with a cloud id whose local copy has an id above 0 gets a source, and
    /// HasLogoPreview is notified in finally because it derives from LogoPreviewSrc.
    /// </summary>
    public void LoadLogoPreview()
    {
        LogoPreviewSrc = null;
        try
        {
            var logoInfo = _activeWlSnapshot?.WebsiteLogo;
            if (logoInfo is null || !logoInfo.IsToggled || string.IsNullOrEmpty(logoInfo.CloudId) || _imageService is null)
            {
                return;
            }
            var localId = _imageService.Repository.GetByCloudId(logoInfo.CloudId)?.ResponseObject?.LocalId ?? 0;
            if (localId > 0)
            {
                LogoPreviewSrc = _mediaServer.GetMediaSrc(localId, MediaType.Image);
            }
        }
        catch
        {
            // The preview is cosmetic; never let an image-resolution failure
            // surface through the caller.
        }
        finally
        {
            OnPropertyChanged(nameof(HasLogoPreview));
        }
    }
    #endregion

    #region Background Preview
    private string _backgroundMediaSrc = "";
    public string BackgroundMediaSrc
    {
        get => _backgroundMediaSrc;
        private set => SetProperty(ref _backgroundMediaSrc, value);
    }

    private bool _isBackgroundVideo;
    public bool IsBackgroundVideo
    {
        get => _isBackgroundVideo;
        private set => SetProperty(ref _isBackgroundVideo, value);
    }

    public bool HasBackground => !string.IsNullOrEmpty(BackgroundMediaSrc);

    /// <summary>
    /// Loads the microsite background preview: resolves the local image
    /// source for pictures and flags videos.
    /// </summary>
    public void LoadBackgroundPreview()
    {
        BackgroundMediaSrc = string.Empty;
        IsBackgroundVideo = false;
        try
        {
            var bg = _activeWlSnapshot?.BackgroundMedia;
            if (bg is null || !bg.IsToggled || string.IsNullOrEmpty(bg.CloudId))
            {
                return;
            }
            if (bg.MediaType == MediaType.Image && _imageService is not null)
            {
                var localId = _imageService.Repository.GetByCloudId(bg.CloudId)?.ResponseObject?.LocalId ?? 0;
                if (localId > 0)
                {
                    BackgroundMediaSrc = _mediaServer.GetMediaSrc(localId, MediaType.Image);
                }
            }
            else if (bg.MediaType == MediaType.Video)
            {
                IsBackgroundVideo = true;
            }
        }
        catch
        {
            // The background preview is cosmetic; never let a media-resolution
            // failure surface through the caller.
        }
        finally
        {
            // Notified in finally because HasBackground derives from BackgroundMediaSrc.
            OnPropertyChanged(nameof(HasBackground));
        }
    }
    #endregion

    #region Fullscreen Preview
    private bool _showFullscreen;
    public bool ShowFullscreen
    {
        get => _showFullscreen;
        set => SetProperty(ref _showFullscreen, value);
    }

    public void OpenFullscreen()
    {
        _telemetry.Log("whitelabel_microsite_fullscreen_opened",
            ("has_background", (object)HasBackground),
            ("has_logo_preview", (object)HasLogoPreview));
        ShowFullscreen = true;
    }

    public void CloseFullscreen()
    {
        _telemetry.Log("whitelabel_microsite_fullscreen_closed");
        ShowFullscreen = false;
    }

    protected override void ReloadSettings()
    {
        LoadSettings();
    }

    /// <summary>
    /// Cancels a pending text save before disposing its token source, and unhooks both handlers so
    /// the services stop calling into this instance.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _textDebounceCts?.Cancel();
        _textDebounceCts?.Dispose();
        if (_whiteLabelService is not null)
            _whiteLabelService.WhiteLabelChanged -= OnWhiteLabelChanged;
        if (_eventManagement is not null)
            _eventManagement.CurrentEventChanged -= OnCurrentEventChanged;
    }
    #endregion
}
