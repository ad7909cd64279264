/*
 * Declares the key-based settings store used by the UI. It covers typed configurations that are
 * saved, loaded, checked, deleted or cleared; plain string, bool and double values with
 * caller-supplied defaults; and a configuration's saved time and age, both nullable.
 */
namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Stores settings configurations (JSON under a key) and single values.
/// </summary>
public interface IConfigurationService
{
    Task SaveConfigurationAsync<T>(string key, T configuration);
    Task<T?> LoadConfigurationAsync<T>(string key);
    bool HasConfiguration(string key);
    Task DeleteConfigurationAsync(string key);
    Task ClearAllConfigurationsAsync();
    void SetValue(string key, string value);
    string GetValue(string key, string defaultValue = "");
    void SetBool(string key, bool value);
    bool GetBool(string key, bool defaultValue = false);
    void SetDouble(string key, double value);
    double GetDouble(string key, double defaultValue = 0.0);
    DateTime? GetConfigurationSavedAt(string key);
    TimeSpan? GetConfigurationAge(string key);
}
