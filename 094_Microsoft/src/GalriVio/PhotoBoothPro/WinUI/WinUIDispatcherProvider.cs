// Stands in for the dispatcher of MAUI's own Windows build, which the package's plain net10.0 build lacks:
// MAUI's dispatcher on a thread is that thread's WinUI DispatcherQueue (the UI thread's, made by
// Application.Start); a thread with no queue has none.
using Microsoft.Maui.Dispatching;
using Microsoft.UI.Dispatching;

namespace GalriVio.PhotoBoothPro.WinUI;

public sealed class WinUIDispatcherProvider : IDispatcherProvider
{
    public IDispatcher? GetForCurrentThread() =>
        DispatcherQueue.GetForCurrentThread() is { } queue ? new QueueDispatcher(queue) : null;

    private sealed class QueueDispatcher(DispatcherQueue queue) : IDispatcher
    {
        public bool IsDispatchRequired => !queue.HasThreadAccess;

        public bool Dispatch(Action action) => queue.TryEnqueue(() => action());

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            var timer = queue.CreateTimer();
            timer.Interval = delay;
            timer.IsRepeating = false;
            timer.Tick += (_, _) => action();
            timer.Start();
            return true;
        }

        public IDispatcherTimer CreateTimer() => new QueueTimer(queue.CreateTimer());
    }

    private sealed class QueueTimer : IDispatcherTimer
    {
        private readonly DispatcherQueueTimer _timer;

        public QueueTimer(DispatcherQueueTimer timer)
        {
            _timer = timer;
            _timer.Tick += (_, _) =>
            {
                if (!IsRepeating) IsRunning = false;
                Tick?.Invoke(this, EventArgs.Empty);
            };
        }

        public TimeSpan Interval { get => _timer.Interval; set => _timer.Interval = value; }

        public bool IsRepeating { get => _timer.IsRepeating; set => _timer.IsRepeating = value; }

        public bool IsRunning { get; private set; }

        public event EventHandler? Tick;

        public void Start()
        {
            _timer.Start();
            IsRunning = true;
        }

        public void Stop()
        {
            _timer.Stop();
            IsRunning = false;
        }
    }
}
