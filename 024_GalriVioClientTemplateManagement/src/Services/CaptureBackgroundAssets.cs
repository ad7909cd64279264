/*
 * Serves embedded JPG framing masks by template type. The resource name comes from the catalog's
 * canonical type, and the bytes are cached per type string.
 */
using System;
using System.Collections.Concurrent;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

/// <summary>
/// Photo-capture framing-mask JPGs. Filename = TemplateLayerCatalog.Canonical(type)
/// lowercased + ".jpg".
/// </summary>
public static class CaptureBackgroundAssets
{
    private const string Folder = "CaptureBackgrounds";

    private static string FileName(string type) =>
        TemplateLayerCatalog.Canonical(type).ToLowerInvariant() + ".jpg";

    public static bool Has(string type) => EmbeddedAssets.Exists(Folder, FileName(type));

    /// <summary>Raw JPG bytes.</summary>
    public static byte[]? GetRaw(string type)
        => _cache.GetOrAdd(type, t =>
        {
            // A missing resource or a read failure yields null. That null is cached too, so the
            // lookup is never retried for the same type string.
            try { return EmbeddedAssets.ReadBytes(Folder, FileName(t)); }
            catch { return null; }
        });

    /// <summary>
    /// Keyed by the type exactly as passed, not its canonical form, so two spellings of one type
    /// are read and stored separately.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte[]?> _cache = new();
}
