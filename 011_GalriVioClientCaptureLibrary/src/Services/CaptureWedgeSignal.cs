namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Takılı kalan kamera işlemlerinin süresini toplar: üreticiler yoklama kaydeder,
/// <see cref="WedgedForMs"/> kayıtlı yoklamaların en büyük değerini döner.
/// </summary>
public static class CaptureWedgeSignal
{
    static readonly object _gate = new();
    static readonly Dictionary<string, Func<long>> _probes = new(StringComparer.Ordinal);
    /// <summary>
    /// Readers use this array without locking. Writers replace it whole under the lock.
    /// </summary>
    static volatile KeyValuePair<string, Func<long>>[] _snapshot = [];

    /// <param name="key">Yoklamayı tanımlayan benzersiz anahtar; aynı anahtar önceki yoklamanın yerine geçer.</param>
    public static void RegisterProbe(string key, Func<long> probe)
    {
        if (string.IsNullOrWhiteSpace(key) || probe is null) return;
        lock (_gate)
        {
            _probes[key] = probe;
            // A fresh copy per registration means readers never enumerate the dictionary while it
            // changes.
            _snapshot = [.. _probes];
        }
    }

    /// <summary>Kayıtlı yoklamaların bildirdiği en uzun takılma süresi (ms); hata veren yoklama yok sayılır.</summary>
    public static long WedgedForMs
    {
        get
        {
            var snapshot = _snapshot;
            // Returns 0 when there are no probes or every probe throws or reports 0 or less.
            long wedged = 0;
            foreach (var p in snapshot)
            {
                try
                {
                    // Probes run on the reading thread, outside the lock.
                    var v = p.Value();
                    if (v > wedged) wedged = v;
                }
                catch
                {
                }
            }
            return wedged;
        }
    }
}
