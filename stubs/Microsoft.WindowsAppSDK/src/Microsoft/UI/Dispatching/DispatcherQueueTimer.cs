// Stands in for Microsoft.UI.Dispatching.DispatcherQueueTimer of the Windows App SDK: raises Tick on its
// DispatcherQueue after each Interval, once or repeatedly, until stopped.
using Windows.Foundation;

namespace Microsoft.UI.Dispatching;

public sealed class DispatcherQueueTimer
{
    private readonly DispatcherQueue _queue;
    private readonly object _gate = new();
    private Timer? _timer;
    private int _run;

    internal DispatcherQueueTimer(DispatcherQueue queue)
    {
        _queue = queue;
    }

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public event TypedEventHandler<DispatcherQueueTimer, object>? Tick;

    public void Start()
    {
        lock (_gate)
        {
            _timer?.Dispose();
            var run = ++_run;
            var due = Interval < TimeSpan.Zero ? TimeSpan.Zero : Interval;
            // A repeating timer with no interval ticks as often as the queue lets it.
            var period = IsRepeating ? (due == TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : due) : Timeout.InfiniteTimeSpan;
            _timer = new Timer(_ => _queue.Enqueue(() => OnTick(run)), null, due, period);
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            _run++;
            _timer?.Dispose();
            _timer = null;
        }
    }

    private void OnTick(int run)
    {
        lock (_gate)
        {
            // A tick queued before Stop or a restart does not run.
            if (run != _run) return;
            if (!IsRepeating)
            {
                _timer?.Dispose();
                _timer = null;
                _run++;
            }
        }

        Tick?.Invoke(this, null!);
    }
}
