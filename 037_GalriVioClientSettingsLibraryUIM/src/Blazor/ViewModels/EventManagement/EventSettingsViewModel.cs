/*
 * Tracks which tab of the event settings is active. At construction it restores the tab from the
 * "EventSettingsActiveTab" setting, falling back to "main", and each change is saved back. SetTab
 * also logs telemetry, but only when the tab actually changes.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;

public class EventSettingsViewModel : SettingsViewModelBase
{
    private const string DefaultTab = "main";
    private readonly ISettingsService _settingsService;
    private readonly IAppTelemetry _telemetry;

    private string _activeTab = DefaultTab;

    public EventSettingsViewModel(ISettingsService settingsService, IAppTelemetry telemetry) : base(settingsService)
    {
        _settingsService = settingsService;
        _telemetry = telemetry;
        _activeTab = _settingsService.GetValue<string>("EventSettingsActiveTab") ?? DefaultTab;
    }

    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            // The tab is saved only when the value really changed; the save is not awaited.
            if (SetProperty(ref _activeTab, value))
            {
                _settingsService.SaveSettingAsync("EventSettingsActiveTab", value);
            }
        }
    }

    public void SetTab(string tab)
    {
        var previousTab = _activeTab;
        ActiveTab = tab;
        // The tab is compared with its value from before the assignment, so choosing the current
        // tab again logs nothing.
        if (previousTab != tab)
        {
            _telemetry.Log("event_settings_tab_opened",
                ("tab", tab),
                ("previous_tab", previousTab));
        }
    }
}
