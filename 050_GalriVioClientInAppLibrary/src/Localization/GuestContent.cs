/*
 * Reads guest screen texts from an embedded resource set through one shared ResourceManager, by
 * key and culture. A blank key gives an empty string; a missing key or any lookup exception gives
 * the key in brackets, so gaps show on screen.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;


namespace GalriVio.Client.InAppLibrary.Localization;

/// <summary>
/// Anonim konuk ekranlar icin cerceve metinleri. Key yoksa
/// gorunur bir placeholder doner, asla bos degil.
/// </summary>
public static class GuestContent
{
    private static readonly ResourceManager _resources = new(
        "GalriVio.Client.InAppLibrary.Localization.ContentResource",
        typeof(GuestContent).Assembly);

    public static IReadOnlyList<string> SupportedLanguageCodes { get; } = new[]
    {
        "en", "tr", "de", "fr", "es", "it", "pt", "ro", "pl", "ru", "cs"
    };

    public static ResourceManager Resources => _resources;

    public static string Get(string key, CultureInfo culture)
    {
        if (string.IsNullOrWhiteSpace(key))
            return string.Empty;
        try
        {
            // A missing key such as "Title" comes back as "[Title]" rather than null.
            return _resources.GetString(key, culture) ?? $"[{key}]";
        }
        catch
        {
            return $"[{key}]";
        }
    }
}
