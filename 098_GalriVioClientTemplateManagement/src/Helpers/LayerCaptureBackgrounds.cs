using System.Collections.Concurrent;
using GalriVio.Client.TemplateManagementLibrary.Services;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Helpers;

/// <summary>Katman öğesi <c>Type</c> → pop-up arka planı için CSS <c>background</c> değeri, yoksa boş.</summary>
public static class LayerCaptureBackgrounds
{
    private const string Dir = "img/capture-bg/";

    // Thread-safe cache: her type için dosya varlığı bir kez sorulur.
    private static readonly ConcurrentDictionary<string, string> _cache = new();

    public static string Css(string type)
    {
        if (string.IsNullOrEmpty(type)) return string.Empty;
        // Hits and misses are both cached under the exact type string, so a missing asset is never
        // checked again. The URL uses the lowercased type.
        return _cache.GetOrAdd(type, static t =>
            CaptureBackgroundAssets.Has(t) ? "url(img/capture-bg/" + t.ToLowerInvariant() + ".jpg) center/cover no-repeat" : string.Empty);
    }
}
