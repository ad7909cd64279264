namespace GalriVio.WordPortraitLibrary.Core.Models.Api;

/// <summary>
/// Colours of the words: one colour, or several blended as a gradient.
/// </summary>
public class WordPortraitColorSetting
{
    public WordPortraitFillType FillType { get; set; }

    public WordPortraitGradientType GradientType { get; set; }

    /// <summary>
    /// Degrees, 0 to 360.
    /// </summary>
    public int LinearGradientAngle { get; set; }

    /// <summary>
    /// Hex colours such as "#30cfd0".
    /// </summary>
    public List<string> Colors { get; set; }
}
