namespace GalriVio.Client.ApiClientLibrary.Services;

/// <summary>
/// Tiny dedup gate for log lines that would otherwise repeat on every poll of a healthy
/// background worker. Thread-safe.
/// <para>
/// <see cref="ShouldLog"/> passes the first occurrence of a key and every <see cref="Window"/>
/// afterwards; the suppressed count accumulates and is reported either to the next passing call
/// or through <see cref="Drain"/>, so an operator still sees HOW MANY cycles a streak covered.
/// </para>
/// <para>When a key's window has ended, its next call logs in full and starts a new window.
/// <see cref="Drain"/> removes every key under the given prefix and returns those with a pending
/// suppressed count, so no suppressed count is lost.</para>
/// </summary>
internal sealed class RepeatedLogLimiter
{
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _lock = new();
    private readonly Func<DateTime> _utcNow; // seam for tests

    public RepeatedLogLimiter(TimeSpan window, Func<DateTime>? utcNow = null)
    {
        Window = window;
        _utcNow = utcNow ?? (() => DateTime.UtcNow);
    }

    public TimeSpan Window { get; }

    /// <summary>Prunes once the limiter holds this many keys and a new key arrives — bounds memory
    /// when many distinct keys are used.</summary>
    private const int PruneThreshold = 256;

    /// <summary>True when the caller should log this key now; false when it is suppressed inside the
    /// current window (its count grows instead).</summary>
    public bool ShouldLog(string key, out int suppressedBefore)
    {
        lock (_lock)
        {
            var now = _utcNow();
            // Keys compare case-insensitively, so "Poll" and "poll" share a window. Example with a
            // 1 min window: a log at t=0 passes, t=10s and t=20s are suppressed, and t=70s passes
            // with suppressedBefore=2.
            if (_entries.TryGetValue(key, out var entry) && now - entry.WindowStart < Window)
            {
                entry.Suppressed++;
                suppressedBefore = 0;
                return false;
            }

            // First occurrence or a new window: the report covers the PRIOR window, so the
            // pending count goes to the caller (which logs it as a repeat annotation).
            suppressedBefore = entry?.Suppressed ?? 0;
            // Pruning happens only for a new key at the threshold. It may remove nothing, so the
            // count can grow past 256.
            if (_entries.Count >= PruneThreshold && entry is null) Prune(now);
            // A fresh entry resets the suppressed count once it has been handed to the caller.
            _entries[key] = new Entry { WindowStart = now };
            return true;
        }
    }

    /// <summary>Returns (key, suppressedCount) pairs for every entry under the given key prefix that
    /// has a pending count, and removes every entry under that prefix.</summary>
    public IReadOnlyList<(string key, int count)> Drain(string keyPrefix)
    {
        lock (_lock)
        {
            if (_entries.Count == 0) return Array.Empty<(string, int)>();
            List<(string key, int count)>? due = null;
            // Keys are copied first because removing entries while enumerating the dictionary
            // would throw.
            foreach (var key in _entries.Keys.Where(k => k.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                var n = _entries[key].Suppressed;
                if (n > 0) (due ??= new List<(string, int)>()).Add((key, n));
                _entries.Remove(key); // every matching key is reset
            }
            return due ?? (IReadOnlyList<(string, int)>)Array.Empty<(string, int)>();
        }
    }

    /// <summary>
    /// Drops keys that are already inert: past their window with nothing pending.
    /// </summary>
    private void Prune(DateTime now)
    {
        // Entries with a pending count are kept so that Drain or the next pass can still report
        // them.
        foreach (var key in _entries.Where(e => e.Value.Suppressed == 0 && now - e.Value.WindowStart >= Window).Select(e => e.Key).ToList())
            _entries.Remove(key);
    }

    private sealed class Entry
    {
        public DateTime WindowStart;
        public int Suppressed;
    }
}
