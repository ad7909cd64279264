namespace GalriVio.WordPortraitLibrary.Core.Models.Api;

/// <summary>
/// Input parameters of a word-portrait generate run: the words and the layer's style.
/// </summary>
public class WordPortraitParameters
{
    public List<string>? Words { get; set; }

    public string? FontName { get; set; }

    public string? FontColor { get; set; }

    public string? BackgroundColor { get; set; }

    public int? ToneBands { get; set; }

    public double? TextureBase { get; set; }

    public WordPortraitColorSetting? ColorSetting { get; set; }
}
