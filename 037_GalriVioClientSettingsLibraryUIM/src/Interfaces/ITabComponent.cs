/*
 * Contract for settings tabs; GetCurrentConfiguration and SetConfiguration default to returning
 * null and doing nothing.
 */
namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

public interface ITabComponent
{
    event EventHandler? ConfigurationChanged;
    bool ValidateConfiguration();
    void LoadConfiguration();
    void SaveConfiguration();
    
    object? GetCurrentConfiguration() => null;
    void SetConfiguration(object? configuration) { }
}
