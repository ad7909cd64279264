using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Services;

/// <summary>
/// Hareket ikonlari icin goruntu anahtarlama (img:{localId}:{cloudId}): ikon yerel
/// diskte yoksa paylasilan buluttan bir kez cekilir; sonraki acilislar dosya olarak
/// calisir; her ikisi de yoksa yedek kullanilir.
/// </summary>
public sealed class GlambotIconImageResolver
{
    public const string Prefix = "img:";

    private readonly ImageProcessorLocalService _images;
    private readonly BlazorMediaHelperService _media;
    /// <summary>
    /// Cloud ids whose background pull has already started. Entries are never removed, so each id
    /// is pulled at most once per instance, even after a failed import.
    /// </summary>
    private readonly HashSet<string> _pulling = new();

    public GlambotIconImageResolver(ImageProcessorLocalService images, BlazorMediaHelperService media)
    {
        _images = images;
        _media = media;
    }

    public static bool IsImageKey(string? key) => key != null && key.StartsWith(Prefix, StringComparison.Ordinal);

    /// <summary>Cloud tarafindaki kimlik varsa anahtara eklenir.</summary>
    public string KeyFor(int localId)
    {
        string? cloudId = _images.GetFile(localId)?.CloudId;
        // Local id 12 with cloud id "abc" gives "img:12:abc"; without a cloud id the key is only
        // "img:12".
        return !string.IsNullOrEmpty(cloudId) ? $"{Prefix}{localId}:{cloudId}" : $"{Prefix}{localId}";
    }

    /// <summary>Yerel dosyayi ImageProcessor'a aktarir.</summary>
    public (string? Key, string? Error) Import(string fullPath)
    {
        var r = _images.ImportFileFromLocalPath(fullPath);
        if (!r.Success || r.File == null)
            return (null, r.Message ?? "import failed");

        System.Diagnostics.Trace.WriteLine($"[ROBOT] hareket ikonu yuklendi localId={r.File.LocalId}");
        return (KeyFor(r.File.LocalId), null);
    }

    /// <summary>Ham img:{localId} anahtarini cloud kimligiyle tamamlar.</summary>
    public string CompleteKey(string key)
    {
        var (localId, cloud) = Parse(key);
        // Only keys with a positive local id and no cloud part are rebuilt; every other key comes
        // back unchanged.
        return localId > 0 && string.IsNullOrEmpty(cloud) ? KeyFor(localId) : key;
    }

    /// <summary>Dosya varsa data uri, yoksa null; eksik cloud kimligi arka planda ceker (sonradan otomatik belirir).</summary>
    public string? ResolveSrc(string? key)
    {
        if (!IsImageKey(key)) return null;

        (int localId, string? cloud) = Parse(key!);
        try
        {
            var local = localId > 0 ? _images.GetFile(localId) : null;
            if (local != null && (string.IsNullOrEmpty(cloud) || local.CloudId == cloud)) // farkli bulut kimligi: ayni yerel ID baska dosya
                return _media.GetMediaSrc(local.LocalId, FileType.Image);

            if (!string.IsNullOrEmpty(cloud))
            {
                var byCloud = _images.GetFileByCloudId(cloud);
                if (byCloud != null)
                    return _media.GetMediaSrc(byCloud.LocalId, FileType.Image);

                // Add returns false for an id that is already pulling, so repeated renders start
                // only one pull.
                if (_pulling.Add(cloud))
                {
                    // Not awaited: this call still returns null, and the icon resolves on a later
                    // call once the import lands. Errors inside the task do not reach the catch
                    // below.
                    _ = Task.Run(async () =>
                    {
                        var imported = await _images.ImportFromCloudByCloudIdAsync(cloud);
                        System.Diagnostics.Trace.WriteLine($"[ROBOT] hareket ikonu buluttan: {cloud} ok={imported?.Success}");
                    });
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"[ROBOT] hareket ikonu cozulemedi ({key}): {ex.GetType().Name}");
        }

        return null;
    }

    private static (int LocalId, string? CloudId) Parse(string key)
    {
        // Splitting into at most two parts keeps later colons in the cloud id: "img:7:a:b" gives 7
        // and "a:b". A non-numeric local part parses as 0 and skips the local lookup.
        string[] parts = key[Prefix.Length..].Split(':', 2);
        int.TryParse(parts[0], out var id);
        return (id, parts.Length > 1 ? parts[1] : null);
    }
}
