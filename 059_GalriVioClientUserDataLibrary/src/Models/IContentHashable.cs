namespace GalriVio.Client.UserDataLibrary.Models;

/// <summary>
/// İçerik hash'i hesaplanabilen bir entity.
/// </summary>
public interface IContentHashable
{
    /// <summary>
    /// Nullable stored hash; compare it with ComputeContentHash to tell whether the content changed
    /// since it was stored.
    /// </summary>
    string? ContentHash { get; set; }

    /// <summary>Yerel değişiklik anı (UTC).</summary>
    DateTime LocalModifiedAtUtc { get; set; }

    /// <summary>Mevcut durumdan hash hesaplar.</summary>
    string ComputeContentHash();
}
