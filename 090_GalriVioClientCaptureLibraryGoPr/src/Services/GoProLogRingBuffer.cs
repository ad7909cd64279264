using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Services;

/// <summary>
/// Global diagnostic ring buffer. Keeps only the last 256 lines so
/// consumers can fetch recent history on demand.
/// </summary>
public static class GoProLogRingBuffer
{
    private const int Capacity = 256;

    private static readonly ConcurrentQueue<string> _lines = new();

    public static void Add(string line)
    {
        _lines.Enqueue(line);

        // Trim overflow.
        while (_lines.Count > Capacity && _lines.TryDequeue(out _)) { }
    }

    public static IReadOnlyList<string> GetRecent(int count)
    {
        if (count <= 0) { return Array.Empty<string>(); }

        var arr = _lines.ToArray();
        // Oldest first from a snapshot. With 256 lines stored and count 10, this returns indices
        // 246..255.
        return arr.Length <= count ? arr : arr[^count..];
    }

    public static void Clear()
    {
        while (_lines.TryDequeue(out _)) { }
    }
}
