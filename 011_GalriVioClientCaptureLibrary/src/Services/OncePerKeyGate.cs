using System;
using System.Collections.Generic;

namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>Lets each key through once.</summary>
public sealed class OncePerKeyGate
{
    private readonly HashSet<string> _seen = new HashSet<string>(StringComparer.Ordinal);
    private readonly object _lock = new object();

    /// <summary>True the first time a key is seen.</summary>
    public bool TryEnter(string key)
    {
        // Keys are never removed, so the set grows with every distinct key. Matching is ordinal
        // and case-sensitive.
        lock (_lock)
            return _seen.Add(key);
    }
}
