namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Tracks which settings changed during a refresh cycle.
/// Begin() before the cycle, MarkChanged(key) on each effective change,
/// End() returns the changed keys. Thread-safe.
/// </summary>
public sealed class RefreshChangeTracker {
    private readonly object _lock = new();
    private readonly HashSet<string> _changed = new(StringComparer.Ordinal);
    private bool _active;

    /// <summary>
    /// Starting a cycle discards any keys left over from an earlier cycle that never reached End().
    /// </summary>
    public void Begin() { lock (_lock) { _active = true; _changed.Clear(); } }
    /// <summary>
    /// Calls made outside a Begin()/End() window are dropped, and a key marked twice is returned
    /// once.
    /// </summary>
    public void MarkChanged(string key) { lock (_lock) { if (_active) _changed.Add(key); } }
    /// <summary>
    /// Returns a copy and clears the set, so a second End() with no Begin() in between returns an
    /// empty list.
    /// </summary>
    public IReadOnlyList<string> End() { lock (_lock) { _active = false; var r = _changed.ToList(); _changed.Clear(); return r; } }
}
