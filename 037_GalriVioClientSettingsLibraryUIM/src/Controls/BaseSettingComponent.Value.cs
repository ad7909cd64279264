namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Controls;

public abstract partial class BaseSettingComponent
{
    /// <summary>
    /// The value of this component's setting (its Key), as the settings service holds it; the
    /// default of T without a service or key.
    /// </summary>
    public T GetValue<T>()
    {
        if (SettingsService == null || string.IsNullOrEmpty(Key))
            return default!;

        return SettingsService.GetValue<T>(Key);
    }
}
