namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Models;

/// <summary>
/// Uygulamanın atıf için kurduğu bayraklar. Both default to off.
/// </summary>
public sealed class AdAttributionOptions
{
    /// <summary>Ek tanılama çıktısı.</summary>
    public bool DebugDiagnostics { get; set; }

    /// <summary>TikTok olaylarını test olayı olarak işaretler.</summary>
    public bool TikTokTestEvents { get; set; }
}
