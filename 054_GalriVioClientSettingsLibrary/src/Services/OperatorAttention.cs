using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GalriVio.Client.SettingsLibrary.Services;

/// <summary>
/// Operatörün dikkatini gerektiren durumlar için süreç içi kayıt.
/// Her anahtar en fazla bir kez tutulur; en son yükseltilen öğe <see cref="Current"/> olarak görünür.
/// </summary>
public static class OperatorAttention
{
    private static readonly object _lock = new();
    private static readonly List<OperatorAttentionItem> _items = new();

    /// <summary>Bir öğe eklendiğinde ya da kaldırıldığında tetiklenir.</summary>
    public static event EventHandler? Changed;

    /// <summary>En son yükseltilen öğe (null ⇒ dikkat gerektiren hiçbir şey yok).</summary>
    public static OperatorAttentionItem? Current
    {
        get
        {
            lock (_lock)
            {
                // Raise appends, so the last element is the most recently raised item.
                return _items.Count > 0 ? _items[^1] : null;
            }
        }
    }

    /// <summary>
    /// Verilen anahtarla bir dikkat öğesi ekler; aynı anahtarlı önceki öğe kaldırılır
    /// ve yenisi listenin sonuna eklenir. Boş anahtar yok sayılır.
    /// </summary>
    /// <param name="key">Dikkat kaynağının anahtarı.</param>
    /// <param name="settingsRoute">İlgili ayar sayfasının rotası (varsa).</param>
    public static void Raise(string? key, string? settingsRoute)
    {
        if (string.IsNullOrEmpty(key)) return;
        lock (_lock)
        {
            // Removing before adding moves a re-raised key to the end and makes it Current again.
            // For example, raising A, B, A leaves [B, A] with Current A.
            _items.RemoveAll(x => x.Key == key);
            _items.Add(new OperatorAttentionItem(key, settingsRoute));
        }

        Trace.WriteLine($"[OPATTN] raise key={key} route={settingsRoute}");
        // This fires outside the lock with a null sender, and on every Raise even when key and
        // route are unchanged.
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Verilen anahtarlı öğeyi kaldırır; bir şey kaldırıldıysa <see cref="Changed"/> tetiklenir.
    /// </summary>
    public static void Clear(string key)
    {
        int removed;
        lock (_lock)
        {
            removed = _items.RemoveAll(x => x.Key == key);
        }
        // No event is fired when nothing matched, including an empty key, since Raise never stores
        // one.
        if (removed == 0) return;

        Trace.WriteLine($"[OPATTN] clear key={key}");
        Changed?.Invoke(null, EventArgs.Empty);
    }
}

/// <summary>
/// Tek bir dikkat öğesi: <see cref="Key"/> kaynağın anahtarı, <see cref="SettingsRoute"/> ilgili ayar sayfasının rotası.
/// </summary>
public sealed record OperatorAttentionItem(string Key, string? SettingsRoute);
