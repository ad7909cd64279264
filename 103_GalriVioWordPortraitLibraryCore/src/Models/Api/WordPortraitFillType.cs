namespace GalriVio.WordPortraitLibrary.Core.Models.Api;

/// <summary>
/// How the words are coloured. Layer settings store the member name.
/// </summary>
public enum WordPortraitFillType
{
    Original,
    Gradient,
    SolidGradient,
    Transparency
}
