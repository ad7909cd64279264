namespace GalriVio.WordPortraitLibrary.Core.Models;

/// <summary>
/// The fonts the word-portrait engine can draw with. Clients replace an unknown font name with
/// Recommended[0] before sending a request.
/// </summary>
public static class WordPortraitFontCatalog
{
    // The engine's full font list is not part of this repository; this holds the one font name
    // the clients show (see WordPortraitPanelBase.FontLabel).
    public static IReadOnlyList<WordPortraitFontFamily> Families { get; } =
    [
        new WordPortraitFontFamily { Name = "Open Sans", Fonts = ["OpenSans_Bold"] }
    ];

    public static IReadOnlyList<string> Recommended { get; } = ["OpenSans_Bold"];

    /// <summary>
    /// Exact, case-sensitive match against every family's fonts.
    /// </summary>
    public static bool IsKnown(string fontName)
    {
        return Families.Any(f => f.Fonts.Contains(fontName, StringComparer.Ordinal));
    }
}
