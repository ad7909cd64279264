namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Raised by ISettingsService.AnyValueChanged: the key that changed and its new value (null when
/// the setting was removed or cleared).
/// </summary>
public class SettingValueChangedEventArgs : EventArgs
{
    public string Key { get; }

    public object? NewValue { get; }

    public SettingValueChangedEventArgs(string key, object? newValue)
    {
        Key = key;
        NewValue = newValue;
    }
}
