/*
 * Picks the colour for start-screen session labels and icons from the theme, the button style, the
 * saved button text colour and the primary colour. The icon resolver hands Outline and IconOnly
 * styles to the label resolver. Other styles take the first non-null of button text colour,
 * primary colour and white.
 */
namespace GalriVio.Client.SettingsLibrary.Helpers;

/// <summary>
/// Start screen tema/stil birleşimi (theme, sbStyle, buttonTextColor, primaryColor).
/// </summary>
public static class ScreenThemeHelper
{
    private const string ThemeDarkMode = "dark-mode";
    private const string ThemeMinimalLight = "minimal-light";

    private const string DarkModeButtonTextDefault = "#0A0A0A";
    private const string MinimalLightButtonTextDefault = "#FFFFFF";

    /// <summary>
    /// Tema varsayılan buton metni ile aynı renkse; tema değişince kullanıcının görsel rengine döner.
    /// </summary>
    public static string ResolveSessionLabelColor(string theme, string? buttonTextColor, string? primaryColor)
    {
        if (string.IsNullOrWhiteSpace(buttonTextColor))
        {
            return primaryColor ?? MinimalLightButtonTextDefault;
        }

        var themeDefault = theme switch
        {
            ThemeDarkMode => DarkModeButtonTextDefault,
            ThemeMinimalLight => MinimalLightButtonTextDefault,
            _ => null
        };

        // A button colour that still equals the known theme's default, compared trimmed and
        // case-insensitively, gives way to the primary colour; e.g. "dark-mode" with " #0a0a0a"
        // and "#FF0066" returns "#FF0066".
        if (themeDefault is not null
            && !string.IsNullOrWhiteSpace(primaryColor)
            && string.Equals(
                buttonTextColor.Trim(),
                themeDefault,
                StringComparison.OrdinalIgnoreCase))
        {
            return primaryColor;
        }

        return buttonTextColor;
    }

    public static string ResolveSessionIconColor(
        string theme,
        string sbStyle,
        string? buttonTextColor,
        string? primaryColor)
    {
        if (sbStyle is "Outline" or "IconOnly")
        {
            return ResolveSessionLabelColor(theme, buttonTextColor, primaryColor);
        }

        return buttonTextColor ?? primaryColor ?? MinimalLightButtonTextDefault;
    }
}
