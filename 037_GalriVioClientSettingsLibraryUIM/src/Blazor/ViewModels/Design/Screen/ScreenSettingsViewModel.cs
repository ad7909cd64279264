using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;

/// <summary>
/// Owns the active tab state for the Screen settings page and persists it as a setting.
/// </summary>
public class ScreenSettingsViewModel : SettingsViewModelBase
{
    /// <summary>
    /// Used when ScreenSettingsActiveTab is missing.
    /// </summary>
    private const string DefaultTab = "main";

    private readonly ISettingsService _settingsService;
    private readonly IAppTelemetry _telemetry;
    private string _activeTab = DefaultTab;

    public ScreenSettingsViewModel(ISettingsService settingsService, IAppTelemetry telemetry) : base(settingsService)
    {
        _settingsService = settingsService;
        _telemetry = telemetry;
        // The tab is read once, at construction.
        _activeTab = _settingsService.GetValue<string>("ScreenSettingsActiveTab") ?? DefaultTab;
    }

    /// <summary>
    /// Persisted active tab key.
    /// </summary>
    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            // Saves only on a real change. SetTab still logs a reselection.
            if (SetProperty(ref _activeTab, value))
                _settingsService.SaveSettingAsync("ScreenSettingsActiveTab", value);
        }
    }

    /// <summary>Sets and persists the active tab from the view. Logs analytics.</summary>
    public void SetTab(string tab)
    {
        ActiveTab = tab;
        _telemetry.Log("screen_design_tab_selected", ("tab", tab ?? ""));
    }
}
