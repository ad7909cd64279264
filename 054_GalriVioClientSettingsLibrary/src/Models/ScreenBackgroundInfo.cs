namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A booth screen with its own background, registered as a singleton by the library that owns
/// the screen. The screen design page offers a background picker for each registration.
/// </summary>
public sealed class ScreenBackgroundInfo
{
    /// <summary>Setting the screen's background is stored under.</summary>
    public string SettingKey { get; set; } = string.Empty;

    /// <summary>Localization key of the picker title.</summary>
    public string TitleKey { get; set; } = string.Empty;

    /// <summary>Localization key of the picker description.</summary>
    public string DescriptionKey { get; set; } = string.Empty;

    /// <summary>Resource set the texts are read from; empty reads the "Settings" set.</summary>
    public string Resource { get; set; } = string.Empty;

    /// <summary>Position among the pickers, lowest first.</summary>
    public int Order { get; set; }
}
