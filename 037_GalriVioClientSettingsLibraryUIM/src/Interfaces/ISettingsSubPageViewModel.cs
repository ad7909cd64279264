namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

/// <summary>
/// View model of a settings sub-page; it reloads its data each time its page is selected.
/// </summary>
public interface ISettingsSubPageViewModel
{
    void RefreshData();
}
