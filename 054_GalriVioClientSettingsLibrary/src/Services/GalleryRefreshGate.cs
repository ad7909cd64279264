/*
 * Holds gallery refresh requests back while the gallery is off screen and replays them through a
 * RequestDebouncer once it is shown. Request forwards the id to the debouncer when the active
 * count is above zero; otherwise it records one pending id under the lock. Activate and Deactivate
 * are counted, so nested activations need matching deactivations, and only the step from zero to
 * one replays the pending request.
 */
using System;
using System.Diagnostics;
namespace GalriVio.Client.SettingsLibrary.Services;

public sealed class GalleryRefreshGate : IDisposable
{
    private readonly string _name;
    private readonly RequestDebouncer _debouncer;
    private readonly object _gate = new();
    private int _activeCount;
    private bool _dirty;
    /// <summary>
    /// Pending record id, where -1 means refresh-all; only meaningful while _dirty is set.
    /// </summary>
    private int _pendingId = -1;
    private bool _pendingHasId;

    /// <summary>
    /// Galeri ekrandayken tazeleme isteklerini debouncer'a iletir; ekranda değilken
    /// tek bir bekleyen istek biriktirir ve galeri açıldığında onu çalıştırır.
    /// </summary>
    public GalleryRefreshGate(string name, Action<int> post, int quietMs = 1000, int maxWaitMs = 10000)
    {
        _name = name;
        _debouncer = new RequestDebouncer(post, quietMs, maxWaitMs);
    }

    public bool IsActive
    {
        get
        {
            lock (_gate)
                return _activeCount > 0;
        }
    }

    public void Request(int id)
    {
        bool active;
        lock (_gate)
        {
            active = _activeCount > 0;
            if (!active)
            {
                // Not on screen: accumulate a single pending request.
                if (!_dirty)
                {
                    // Hidden Request(5) then Request(7) leaves -1 pending, while Request(5) twice
                    // keeps 5.
                    _dirty = true;
                    _pendingId = id;
                    _pendingHasId = true;
                }
                else if (id < 0 || _pendingId != id)
                {
                    // Either refresh-all wins, or two different record ids collapse to refresh-all.
                    _pendingId = -1;
                }
            }
        }

        if (active)
            _debouncer.Request(id);
        else
            Log($"[GATE] {_name}: istek bastirildi (galeri ekranda degil), kirli isaretlendi");
    }

    public void Activate()
    {
        bool fire;
        int pendingId;
        lock (_gate)
        {
            _activeCount++;
            fire = _dirty && _activeCount == 1;
            // Captured before the reset below, since the replay happens outside the lock.
            pendingId = _pendingHasId ? _pendingId : -1;
            if (fire)
            {
                _dirty = false;
                _pendingHasId = false;
                _pendingId = -1;
            }
        }

        // The debouncer is called after _gate is released, so the two locks are never held
        // together.
        if (fire)
        {
            Log($"[GATE] {_name}: acildi → birikmis tazeleme calisiyor (forceId={pendingId})");
            _debouncer.Request(pendingId);
        }
    }

    public void Deactivate()
    {
        lock (_gate)
        {
            // Extra Deactivate calls are ignored rather than driving the count negative.
            if (_activeCount > 0)
                _activeCount--;
        }
    }

    private static void Log(string line) => Trace.WriteLine(line);

    /// <summary>
    /// Stops the debouncer's timer and drops its pending request.
    /// </summary>
    public void Dispose() => _debouncer.Dispose();
}
