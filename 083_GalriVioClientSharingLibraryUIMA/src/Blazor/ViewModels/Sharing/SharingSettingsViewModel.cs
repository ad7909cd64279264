/*
 * Holds which tab of the sharing settings screen is active, starting on the activation tab, and
 * logs each actual tab change to telemetry when telemetry is available.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Interfaces;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.Sharing;

public class SharingSettingsViewModel : ObservableObject
{
    private readonly IAppTelemetry? _telemetry = ServiceHelper.GetService<IAppTelemetry>();

    private string _activeTab = "activation";
    public string ActiveTab
    {
        get => _activeTab;
        set
        {
            // SetProperty returns false when the value is unchanged, so selecting the current tab
            // again is not logged.
            if (SetProperty(ref _activeTab, value))
                _telemetry?.Log("sharing_settings_tab_selected", ("tab", value));
        }
    }
}
