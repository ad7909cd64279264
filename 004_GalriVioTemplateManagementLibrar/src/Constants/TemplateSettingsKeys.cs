using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.TemplateManagementLibrary.Core.Constants;

/// <summary>
/// Template ile ilgili settings anahtarları.
/// Settings.cs'de tanımlanan değerleri buraya taşıyoruz.
/// </summary>
public static class TemplateSettingsKeys
{
    // SETTINGS
    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Template", Default = "Select a Template", Description = "Title of the template selection screen.")]
    public const string TemplatePageTitle = "TemplatePageTitle";
    
    /// <summary>
    /// The value, not the constant name, is the key. Changing it orphans values already saved under
    /// the old key.
    /// </summary>
    [EventSetting(SettingValueType.File, Default = "welcomebackground.png")]
    public const string TemplateScreenBackground = "TemplateScreenBackground";
 
}
