namespace GalriVio.WordPortraitLibrary.Core.Models.Api;

/// <summary>
/// Layer settings store the member name.
/// </summary>
public enum WordPortraitGradientType
{
    Linear,
    LinearGradient,
    RadialGradient
}
