/*
 * Tracks which sub-tab of the session settings page is active and restores it from settings when
 * the view model is created. Changing the tab through SetTab saves the new value through ActiveTab
 * and logs a telemetry event.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;

/// <summary>
/// ViewModel for the Session Settings page.
/// </summary>
public class SessionSettingsViewModel : SettingsViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly IAppTelemetry _telemetry;
    
    /// <summary>
    /// Default sub-tab when none is stored.
    /// </summary>
    private const string DefaultTab = "";

    private string _activeTab = DefaultTab;

    public SessionSettingsViewModel(
        ISettingsService settingsService,
        IAppTelemetry telemetry
    ) : base(settingsService)
    {
        _settingsService = settingsService;
        _telemetry = telemetry;
        // A missing stored tab falls back to DefaultTab.
        _activeTab = _settingsService.GetValue<string>("SessionSettingsActiveTab") ?? DefaultTab;
    }

    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            // The tab is saved only when SetProperty reports a change, so selecting the current
            // tab again writes nothing.
            if (SetProperty(ref _activeTab, value))
            {
                _ = _settingsService.SaveSettingAsync("SessionSettingsActiveTab", value);
            }
        }
    }

    public void SetTab(string tab)
    {
        // Telemetry is logged on every call, even when the tab did not change.
        ActiveTab = tab;
        _telemetry.Log(
            "session_settings_tab_selected",
            ("tab", tab ?? "")
        );
    }
}
