using System;
using System.Threading;
namespace GalriVio.Client.SettingsLibrary.Services;

/// <summary>
/// Coalesces a burst of refresh requests (e.g. dozens of media update events during a
/// print sweep) into a single execution so the gallery UI is not hammered on the UI
/// thread. Requests arriving within <c>quietMs</c> of each other are merged;
/// the last requested id wins. Furthermore, the action is guaranteed to fire within
/// <c>maxWaitMs</c> of the first request of a burst, so a continuous stream
/// of updates cannot starve the action indefinitely.
/// </summary>
public sealed class RequestDebouncer : IDisposable
{
    private readonly object _gate = new();
    private readonly Action<int> _post;
    private readonly int _quietMs;
    private readonly int _maxWaitMs;
    private Timer? _timer;
    private long _firstRequestAt;
    private bool _pending;
    private int _lastId;
    private bool _sawForceAll;

    public RequestDebouncer(Action<int> post, int quietMs = 1000, int maxWaitMs = 10000)
    {
        _post = post ?? throw new ArgumentNullException(nameof(post));
        _quietMs = quietMs;
        _maxWaitMs = maxWaitMs;
    }

    /// <summary>
    /// Requests execution. Defers while a request came in within the quiet period — but
    /// fires no later than <c>maxWaitMs</c> after the first request of the
    /// burst, regardless of a constant event stream. A negative id collapses the whole
    /// burst into a refresh-all execution.
    /// </summary>
    public void Request(int id)
    {
        lock (_gate)
        {
            long now = Environment.TickCount64;
            if (!_pending)
            {
                _pending = true;
                _firstRequestAt = now;
                // This is reset only when a burst starts, so one negative id anywhere in the burst
                // makes the whole burst fire as refresh-all.
                _sawForceAll = false;
            }
            if (id < 0)
                _sawForceAll = true;
            _lastId = id;

            // Quiet-debounce with an absolute deadline of maxWaitMs since the first
            // request of the burst: each arrival pushes the timer out by at most the
            // remaining budget, so the action fires at first + maxWait at the latest.
            long elapsed = now - _firstRequestAt;
            // With quietMs 1000 and maxWaitMs 10000, a request at 0 ms is due in 1000. At 9500 ms,
            // min(1000, 500) gives 500. At 10200 ms the clamp gives 0 and it fires at once.
            int due = (int)Math.Max(0, Math.Min(_quietMs, _maxWaitMs - elapsed));

            _timer ??= new Timer(_ => Fire(), null, Timeout.Infinite, Timeout.Infinite);
            _timer.Change(due, Timeout.Infinite);
        }
    }

    private void Fire()
    {
        int id;
        lock (_gate)
        {
            // A timer callback that lands after Dispose or an earlier fire has cleared _pending
            // does nothing.
            if (!_pending) return;
            _pending = false;
            id = _sawForceAll ? -1 : _lastId;
        }

        try
        {
            // This runs outside the lock, so requests arriving during the post start a new burst
            // instead of waiting.
            _post(id);
        }
        catch
        {
            // Posting must never escape onto the timer thread.
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _timer?.Dispose();
            _timer = null;
            _pending = false;
        }
    }
}
