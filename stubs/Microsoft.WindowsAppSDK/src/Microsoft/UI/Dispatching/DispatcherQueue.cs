// Stands in for Microsoft.UI.Dispatching.DispatcherQueue of the Windows App SDK: the queue that runs a
// thread's UI work. Each thread has one; its work runs one item at a time, on the thread's
// SynchronizationContext when it has one, else in order on a thread-pool thread. Work that throws is
// reported to Microsoft.UI.Xaml.Application.UnhandledException and then ends the process, as in WinUI.
namespace Microsoft.UI.Dispatching;

public sealed class DispatcherQueue
{
    [ThreadStatic]
    private static DispatcherQueue? _forThread;

    private readonly SynchronizationContext? _context;
    private readonly object _gate = new();
    private readonly Queue<Action> _pending = new();
    private bool _draining;

    private DispatcherQueue(SynchronizationContext? context)
    {
        _context = context;
    }

    /// <summary>The queue of the calling thread, made on first use.</summary>
    internal static DispatcherQueue ForCurrentThread() => _forThread ??= new DispatcherQueue(SynchronizationContext.Current);

    /// <summary>The queue of the calling thread; null when the thread has none.</summary>
    public static DispatcherQueue? GetForCurrentThread() => _forThread;

    /// <summary>True on the thread whose queue this is.</summary>
    public bool HasThreadAccess => _forThread == this;

    public bool TryEnqueue(DispatcherQueueHandler callback)
    {
        Enqueue(() => callback());
        return true;
    }

    public DispatcherQueueTimer CreateTimer() => new(this);

    internal void Enqueue(Action work)
    {
        if (_context is not null)
        {
            _context.Post(_ => Run(work), null);
            return;
        }

        lock (_gate)
        {
            _pending.Enqueue(work);
            if (_draining) return;
            _draining = true;
        }
        ThreadPool.QueueUserWorkItem(_ => Drain());
    }

    private void Drain()
    {
        while (true)
        {
            Action next;
            lock (_gate)
            {
                if (_pending.Count == 0)
                {
                    _draining = false;
                    return;
                }
                next = _pending.Dequeue();
            }
            Run(next);
        }
    }

    private static void Run(Action work)
    {
        try
        {
            work();
        }
        catch (Exception ex)
        {
            Microsoft.UI.Xaml.Application.ReportUnhandled(ex);
            throw;
        }
    }
}
