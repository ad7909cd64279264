namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>Kayıt segmenti efekt türü — <see cref="VideoEffectSegment.Effect"/>.</summary>
public static class VideoEffectKinds
{
    /// <summary>
    /// Plain string values assigned to Effect; new segments default to Slow.
    /// </summary>
    public const string Slow = "Slow";
    public const string Fast = "Fast";
    public const string Reverse = "Reverse";
}
