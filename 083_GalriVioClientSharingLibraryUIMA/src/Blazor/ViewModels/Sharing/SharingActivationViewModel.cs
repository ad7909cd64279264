/*
 * Backs the sharing activation screen. It holds seven color rows for an event microsite, loads and
 * saves them through the settings service, and applies named presets that overwrite and persist
 * every row at once. Loading reads the stored entry for each row and marks the theme as custom,
 * while choosing a preset writes all rows and saves them one by one. It also builds the microsite
 * address from the current event's cloud id and tracks which color popover is open. A handler on
 * the event service's change event refreshes every bound property when the current event changes,
 * and Dispose removes it.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.Sharing;

/// <summary>
/// Implements IDisposable so the handler added to the event service in the constructor can be
/// removed before the view model is discarded.
/// </summary>
public class SharingActivationViewModel : ObservableObject, IDisposable
{
    private readonly ISettingsService _settingsService;
    private readonly EventManagementService _eventManagement;
    /// <summary>
    /// Resolved through the service helper rather than injected, so it may be null; every use goes
    /// through a null-conditional call.
    /// </summary>
    private readonly IAppTelemetry? _telemetry;

    // Color row definitions
    public ColorRowModel[] ColorRows { get; } = new[]
    {
        new ColorRowModel("BackgroundColor", "EventMicroSiteBackgroundColor") { Entry = new ColorSettingEntry { Color1 = "#3E1C96", Color2 = "#0C0A1D", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial } },
        new ColorRowModel("Primary", "EventMicroSiteMainTextColor") { Entry = new ColorSettingEntry { Color1 = "#B692F6", Color2 = "#F43F5E", FillType = ColorFillType.Solid } },
        new ColorRowModel("Secondary", "EventMicroSiteSecondaryTextColor") { Entry = new ColorSettingEntry { Color1 = "#F9A8D4", Color2 = "#F79009", FillType = ColorFillType.Solid } },
        new ColorRowModel("ButtonBG", "EventMicroSiteButtonBGColor") { Entry = new ColorSettingEntry { Color1 = "#9E77ED", Color2 = "#6941C6", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear } },
        new ColorRowModel("ButtonText", "EventMicroSiteButtonTextColor") { Entry = new ColorSettingEntry { Color1 = "#FFFFFF", Color2 = "#E4E7EC", FillType = ColorFillType.Solid } },
        new ColorRowModel("CountdownColor", "EventMicroSiteCountdownColor") { Entry = new ColorSettingEntry { Color1 = "#F472B6", Color2 = "#7F56D9", FillType = ColorFillType.Solid } },
        new ColorRowModel("QRBackgroundColor", "EventMicroSiteQrBGColor") { Entry = new ColorSettingEntry { Color1 = "#9E77ED", Color2 = "#6941C6", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear } },
    };

    /// <summary>
    /// -1 means no popover is open; otherwise this is an index into ColorRows.
    /// </summary>
    private int _openPopoverIndex = -1;
    /// <summary>
    /// Starts as the preset name whose colors equal the ColorRows initializers, since that name
    /// falls to the default branch in SelectTheme.
    /// </summary>
    private string _selectedTheme = "purple-dream";

    public SharingActivationViewModel(ISettingsService settingsService, EventManagementService? eventManagement = null)
    {
        _settingsService = settingsService;
        // The handler is attached only when an event service is supplied, and Dispose detaches it
        // under the same null check.
        _eventManagement = eventManagement!;
        _telemetry = ServiceHelper.GetService<IAppTelemetry>();
        if (_eventManagement != null)
            _eventManagement.CurrentEventChanged += OnCurrentEventChanged;
    }

    private void OnCurrentEventChanged(object? sender, EventLocalEntity? e)
    {
        // An empty property name tells bindings that all properties changed, so MicrositeUrl and
        // HasMicrositeUrl are re-read for the new event.
        OnPropertyChanged(string.Empty);
    }

    public string? MicrositeUrl
    {
        get
        {
            // Yields null when there is no event service, no current event, or an empty cloud id;
            // otherwise the id is appended to a fixed base address.
            var cloudId = _eventManagement?.CurrentEvent?.CloudId;
            if (string.IsNullOrEmpty(cloudId)) return null;
            return $"https://v3.eventshare.example/samplesession/{cloudId}";
        }
    }

    public bool HasMicrositeUrl => !string.IsNullOrEmpty(MicrositeUrl);

    public async Task OpenMicrositeAsync()
    {
        var url = MicrositeUrl;
        // Returns before logging, so telemetry records only launches that are actually attempted.
        if (string.IsNullOrEmpty(url)) return;
        _telemetry?.Log("sharing_microsite_opened");
        // Any exception from building the Uri or from the launcher is swallowed, and the telemetry
        // entry has already been written.
        try { await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new System.Uri(url)); }
        catch { }
    }

    public void LoadSettings()
    {
        try
        {
            // With no event selected, the rows keep their current entries and SelectedTheme is
            // left unchanged.
            if (!_settingsService.IsEventSelected()) return;

            foreach (var row in ColorRows)
                LoadColorRow(row);

            // Set after loading, whether or not the stored colors match a preset, so the screen
            // shows the custom state.
            SelectedTheme = "custom";
            OnPropertyChanged(string.Empty);
        }
        catch { }
    }

    public bool LoadWhiteLabelOverride()
    {
        try
        {
            if (!_settingsService.IsEventSelected()) return false;
            // Only a stored value of exactly true gives true; null, false, no selected event or an
            // exception all give false.
            return _settingsService.GetValue<bool?>("EventWhiteLabelOverrideEnabled") == true;
        }
        catch { return false; }
    }

    // --- Popover state ---
    public int OpenPopoverIndex
    {
        get => _openPopoverIndex;
        set => SetProperty(ref _openPopoverIndex, value);
    }

    public void TogglePopover(int index)
    {
        // Acts as a toggle. With index 2 open, calling TogglePopover(2) closes it (-1), and
        // calling TogglePopover(3) switches to row 3.
        OpenPopoverIndex = OpenPopoverIndex == index ? -1 : index;
    }

    private void LoadColorRow(ColorRowModel row)
    {
        try
        {
            // Each row has its own try block, so a failed read for one key leaves that row
            // unchanged and the loop in LoadSettings moves on to the next.
            var entry = _settingsService.GetValue<ColorSettingEntry>(row.SettingsKey);
            // A missing setting returns null, and the row then keeps its current entry (initially
            // the default preset's colors).
            if (entry != null) row.Entry = entry;
        }
        catch { }
    }

    public void SaveColorRow(int index)
    {
        // The index must be 0 to 6. Any other value throws, and nothing here catches it.
        var row = ColorRows[index];
        // The save is started without awaiting the returned task, so this method returns before
        // the save completes.
        _settingsService.SaveSettingAsync(row.SettingsKey, row.Entry);
        OnPropertyChanged(string.Empty);
    }

    public string SelectedTheme
    {
        get => _selectedTheme;
        set => SetProperty(ref _selectedTheme, value);
    }

    public void SelectTheme(string themeName)
    {
        // Logged before any colors change, and also for the custom name, which changes no colors.
        _telemetry?.Log("sharing_activation_theme_selected", ("theme", themeName));
        SelectedTheme = themeName;

        // Only changes the theme name and refreshes the bindings. Stored and displayed colors stay
        // as they are.
        if (themeName == "custom")
        {
            OnPropertyChanged(string.Empty);
            return;
        }

        // Any name other than the four listed, including the initial preset name, uses the last
        // branch, which repeats the ColorRows initial values.
        var (bg, mainText, secText, btnBg, btnText, countdown) = themeName switch
        {
            "ocean-breeze" => (
                bg:        new ColorSettingEntry { Color1 = "#0D3B66", Color2 = "#061220", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                mainText:  new ColorSettingEntry { Color1 = "#7DD3FC", Color2 = "#0EA5E9", FillType = ColorFillType.Solid },
                secText:   new ColorSettingEntry { Color1 = "#67E8F9", Color2 = "#06B6D4", FillType = ColorFillType.Solid },
                btnBg:     new ColorSettingEntry { Color1 = "#38BDF8", Color2 = "#0284C7", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear },
                btnText:   new ColorSettingEntry { Color1 = "#FFFFFF", Color2 = "#E0F2FE", FillType = ColorFillType.Solid },
                countdown: new ColorSettingEntry { Color1 = "#38BDF8", Color2 = "#0369A1", FillType = ColorFillType.Solid }
            ),
            "sunset-glow" => (
                bg:        new ColorSettingEntry { Color1 = "#3D1520", Color2 = "#1A0808", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                mainText:  new ColorSettingEntry { Color1 = "#FCA5A5", Color2 = "#EF4444", FillType = ColorFillType.Solid },
                secText:   new ColorSettingEntry { Color1 = "#FDE68A", Color2 = "#F59E0B", FillType = ColorFillType.Solid },
                btnBg:     new ColorSettingEntry { Color1 = "#FB923C", Color2 = "#DC2626", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear },
                btnText:   new ColorSettingEntry { Color1 = "#FFFFFF", Color2 = "#FEF3C7", FillType = ColorFillType.Solid },
                countdown: new ColorSettingEntry { Color1 = "#F87171", Color2 = "#FBBF24", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear }
            ),
            "dark-mode" => (
                bg:        new ColorSettingEntry { Color1 = "#1E1E1E", Color2 = "#0A0A0A", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                mainText:  new ColorSettingEntry { Color1 = "#F5F5F5", Color2 = "#A3A3A3", FillType = ColorFillType.Solid },
                secText:   new ColorSettingEntry { Color1 = "#A3A3A3", Color2 = "#525252", FillType = ColorFillType.Solid },
                btnBg:     new ColorSettingEntry { Color1 = "#F5F5F5", Color2 = "#D4D4D4", FillType = ColorFillType.Solid },
                btnText:   new ColorSettingEntry { Color1 = "#0A0A0A", Color2 = "#404040", FillType = ColorFillType.Solid },
                countdown: new ColorSettingEntry { Color1 = "#E5E5E5", Color2 = "#A3A3A3", FillType = ColorFillType.Solid }
            ),
            "minimal-light" => (
                bg:        new ColorSettingEntry { Color1 = "#FFFFFF", Color2 = "#F2F4F7", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                mainText:  new ColorSettingEntry { Color1 = "#1D2939", Color2 = "#475467", FillType = ColorFillType.Solid },
                secText:   new ColorSettingEntry { Color1 = "#667085", Color2 = "#344054", FillType = ColorFillType.Solid },
                btnBg:     new ColorSettingEntry { Color1 = "#475467", Color2 = "#1D2939", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear },
                btnText:   new ColorSettingEntry { Color1 = "#FFFFFF", Color2 = "#F2F4F7", FillType = ColorFillType.Solid },
                countdown: new ColorSettingEntry { Color1 = "#344054", Color2 = "#101828", FillType = ColorFillType.Solid }
            ),
            _ => (
                bg:        new ColorSettingEntry { Color1 = "#3E1C96", Color2 = "#0C0A1D", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Radial },
                mainText:  new ColorSettingEntry { Color1 = "#B692F6", Color2 = "#F43F5E", FillType = ColorFillType.Solid },
                secText:   new ColorSettingEntry { Color1 = "#F9A8D4", Color2 = "#F79009", FillType = ColorFillType.Solid },
                btnBg:     new ColorSettingEntry { Color1 = "#9E77ED", Color2 = "#6941C6", FillType = ColorFillType.Gradient, GradientType = ColorGradientType.Linear },
                btnText:   new ColorSettingEntry { Color1 = "#FFFFFF", Color2 = "#E4E7EC", FillType = ColorFillType.Solid },
                countdown: new ColorSettingEntry { Color1 = "#F472B6", Color2 = "#7F56D9", FillType = ColorFillType.Solid }
            )
        };

        // The assignments depend on the order of ColorRows: background, main text, secondary text,
        // button background, button text, countdown, then QR background.
        ColorRows[0].Entry = bg;
        ColorRows[1].Entry = mainText;
        ColorRows[2].Entry = secText;
        ColorRows[3].Entry = btnBg;
        ColorRows[4].Entry = btnText;
        ColorRows[5].Entry = countdown;
        // The QR background gets a copy of the button background, so the two rows hold separate
        // objects and editing one does not change the other.
        ColorRows[6].Entry = CloneEntry(btnBg);

        // Writes all seven rows to settings. Each SaveColorRow call also raises a refresh of all
        // properties.
        for (int i = 0; i < ColorRows.Length; i++)
            SaveColorRow(i);

        OnPropertyChanged(string.Empty);
    }

    public void ResetAllColors()
    {
        // The preset name has no case of its own, so it takes the default branch, which restores
        // the initial colors and saves all rows.
        SelectTheme("purple-dream");
    }

    /// <summary>
    /// Copies all five fields, including the linear gradient angle, into a new entry.
    /// </summary>
    private static ColorSettingEntry CloneEntry(ColorSettingEntry e) => new()
    {
        Color1 = e.Color1,
        Color2 = e.Color2,
        FillType = e.FillType,
        GradientType = e.GradientType,
        LineerGradientAngle = e.LineerGradientAngle
    };

    public void Dispose()
    {
        if (_eventManagement != null)
            _eventManagement.CurrentEventChanged -= OnCurrentEventChanged;
    }
}
