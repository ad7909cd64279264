using System.Collections.Concurrent;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Services;

/// <summary>
/// Layer tipleri icin kayit merkezi. Her layer tipi bir <see cref="LayerTypeInfo"/>
/// ile kaydolur; menu ve template tipine gore listeler bu katalogdan kurulur.
/// </summary>
public static class LayerTypeCatalog
{
    /// <summary>
    /// Keys compare case-insensitively, so registering "Text" after "text" replaces the earlier
    /// entry; All breaks Order ties by ordinal key.
    /// </summary>
    private static readonly ConcurrentDictionary<string, LayerTypeInfo> _types = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Null means no restriction. The set is only ever replaced whole, never mutated, so readers
    /// see either the old or the new allow-list.
    /// </summary>
    private static volatile HashSet<string>? _allowed;

    public static event EventHandler? Changed;

    /// <summary>Bir layer tipi tanimlar; ayni anahtarla yeniden tanimlamasi ustune yazar
    /// &amp; Changed'i da yukseltir.</summary>
    public static void Register(LayerTypeInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);
        _types[info.Key] = info;
        // The entry is stored before Changed fires, so a throwing handler cannot undo it and the
        // exception never reaches the caller.
        try { Changed?.Invoke(null, EventArgs.Empty); }
        catch { /* tek bir abonenin hatasi digerlerini/kaydi icin sorun etmesin */ }
    }

    /// <summary>Kayitli tum tipler; once Order'a, sonra anahtara gore sirali.</summary>
    public static IReadOnlyList<LayerTypeInfo> All =>
        _types.Values.OrderBy(t => t.Order).ThenBy(t => t.Key, StringComparer.Ordinal).ToList();

    /// <summary>Bu anahtar icin kayitli tip. Kayitli degilse null.</summary>
    public static LayerTypeInfo? Get(string key) => string.IsNullOrEmpty(key)
        ? null
        : (_types.TryGetValue(key, out var info) ? info : null);

    /// <summary>Tipin kayitli olup olmadigini sorgular; kayitli degilse false.</summary>
    public static bool IsRegistered(string key) => Get(key) is not null;

    /// <summary>
    /// Yalniz verilen anahtarlardaki tiplere izin verir (<see cref="IsAllowed"/>); bos
    /// anahtarlar atlanir. Ardindan Changed'i yukseltir.
    /// </summary>
    public static void AllowOnly(IEnumerable<string> keys)
    {
        ArgumentNullException.ThrowIfNull(keys);
        // Blank keys are dropped; if every key is blank the set is empty and, being non-null, it
        // hides every type from the menus.
        _allowed = new HashSet<string>((from k in keys where !string.IsNullOrWhiteSpace(k) select k), StringComparer.OrdinalIgnoreCase);
        try { Changed?.Invoke(null, EventArgs.Empty); }
        catch { /* tek bir abonenin hatasi digerlerini/kaydi icin sorun etmesin */ }
    }

    /// <summary>
    /// <c>AllowOnly</c> cagrildiysa true; o zaman <see cref="ForTemplateType"/> ve
    /// <see cref="MenuTypes"/> izinsiz tipleri gostermez.
    /// </summary>
    public static bool IsRestricted => _allowed is not null;

    /// <summary>
    /// An empty key passes only while no allow-list is set.
    /// </summary>
    public static bool IsAllowed(string key) => _allowed is null || (!string.IsNullOrEmpty(key) && _allowed.Contains(key));

    /// <summary>Menude gosterilen ve izinli (<see cref="IsAllowed"/>) tipler, sirali.</summary>
    public static IReadOnlyList<LayerTypeInfo> MenuTypes => All
        .Where(t => t.ShowInMenu && IsAllowed(t.Key)).ToList();

    /// <summary>Menude gosterilen, izinli ve bu template tipini destekleyen tipler.</summary>
    public static IReadOnlyList<LayerTypeInfo> ForTemplateType(string templateType) => All
        .Where(t => t.ShowInMenu && IsAllowed(t.Key) && t.SupportsTemplateType(templateType)).ToList();

    /// <summary>Bu anahtardaki tip capture kullaniyorsa true; kayitli degilse false.</summary>
    public static bool UsesCapture(string key) => Get(key)?.UsesCapture == true;

    /// <summary>Bu anahtardaki tip sunucu gerektiriyorsa true; kayitli degilse false.</summary>
    public static bool RequiresServer(string key) => Get(key)?.RequiresServer == true;
}
