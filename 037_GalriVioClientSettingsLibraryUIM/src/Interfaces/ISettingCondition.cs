using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Controls;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

/// <summary>
/// A condition on stored settings that decides whether a setting control or tab is shown.
/// </summary>
public interface ISettingCondition
{
    /// <summary>Whether the condition reads the setting <paramref name="key"/>.</summary>
    bool HasKey(string key);

    /// <summary>Evaluates against the value the setting control holds.</summary>
    bool Evaluate(BaseSettingComponent settingComponent);

    /// <summary>Evaluates against the stored settings.</summary>
    bool Evaluate(ISettingsService settingService);
}
