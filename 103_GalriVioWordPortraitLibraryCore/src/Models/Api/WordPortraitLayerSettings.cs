namespace GalriVio.WordPortraitLibrary.Core.Models.Api;

/// <summary>
/// Style of a word-portrait layer. Unset values are left null.
/// </summary>
public class WordPortraitLayerSettings
{
    public string? FontName { get; set; }

    public string? FontColor { get; set; }

    public string? BackgroundColor { get; set; }

    /// <summary>
    /// Number of tone bands the photo is split into.
    /// </summary>
    public int? ToneBands { get; set; }

    public double? TextureBase { get; set; }

    public WordPortraitColorSetting? ColorSetting { get; set; }

    /// <summary>
    /// The generate parameters for these settings and the given words.
    /// </summary>
    public WordPortraitParameters ToParameters(List<string> words)
    {
        return new WordPortraitParameters
        {
            Words = words,
            FontName = FontName,
            FontColor = FontColor,
            BackgroundColor = BackgroundColor,
            ToneBands = ToneBands,
            TextureBase = TextureBase,
            ColorSetting = ColorSetting
        };
    }
}
