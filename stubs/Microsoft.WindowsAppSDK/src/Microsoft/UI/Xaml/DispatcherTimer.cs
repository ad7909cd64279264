// Stands in for Microsoft.UI.Xaml.DispatcherTimer of WinUI 3: raises Tick after each Interval on the
// DispatcherQueue of the thread that made it, until stopped.
using Microsoft.UI.Dispatching;

namespace Microsoft.UI.Xaml;

public class DispatcherTimer
{
    private readonly DispatcherQueueTimer _timer;

    public DispatcherTimer()
    {
        _timer = DispatcherQueue.ForCurrentThread().CreateTimer();
        _timer.Tick += (_, _) => Tick?.Invoke(this, null!);
    }

    public TimeSpan Interval
    {
        get => _timer.Interval;
        set => _timer.Interval = value;
    }

    public event EventHandler<object>? Tick;

    public void Start() => _timer.Start();

    public void Stop() => _timer.Stop();
}
