namespace GalriVio.WordPortraitLibrary.Core.Models;

/// <summary>
/// A group of fonts shown together in font pickers.
/// </summary>
public class WordPortraitFontFamily
{
    public string Name { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// Font names as the engine knows them, e.g. "OpenSans_Bold".
    /// </summary>
    public List<string> Fonts { get; set; }
}
