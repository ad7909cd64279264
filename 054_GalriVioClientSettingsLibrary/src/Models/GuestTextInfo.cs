using System.Globalization;

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// One guest-screen text that the operator can edit under Settings → Guest Screens: the setting
/// that stores it, its label and the culture-dependent default.
/// </summary>
public class GuestTextInfo
{
    public string SettingKey { get; set; } = string.Empty;

    public string LabelKey { get; set; } = string.Empty;

    /// <summary>
    /// The default text for a culture, looked up each time it is asked for.
    /// </summary>
    public Func<CultureInfo, string> Default { get; set; } = _ => string.Empty;

    /// <summary>
    /// Whether the text is rewritten in the new language when the guest language changes.
    /// </summary>
    public bool Translatable { get; set; } = true;

    /// <summary>
    /// Whether the default is written into the settings when the setting is missing.
    /// </summary>
    public bool SeedWhenMissing { get; set; } = true;

    public bool Editable { get; set; } = true;
}
