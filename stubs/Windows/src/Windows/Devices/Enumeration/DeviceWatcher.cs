// Stands in for Windows.Devices.Enumeration.DeviceWatcher of the Windows SDK projection: reports the
// devices present when started (Added for each, then EnumerationCompleted, on a pool thread), and
// Stopped when stopped. The stand-in host's device set does not change while it runs, so Removed
// and Updated are never raised.
using Windows.Foundation;

namespace Windows.Devices.Enumeration;

public sealed class DeviceWatcher
{
    private readonly Func<IReadOnlyList<DeviceInformation>> _present;
    private readonly object _gate = new();

    internal DeviceWatcher(Func<IReadOnlyList<DeviceInformation>> present) => _present = present;

    public event TypedEventHandler<DeviceWatcher, DeviceInformation>? Added;

    public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>? Removed;

    public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>? Updated;

    public event TypedEventHandler<DeviceWatcher, object>? EnumerationCompleted;

    public event TypedEventHandler<DeviceWatcher, object>? Stopped;

    public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

    public void Start()
    {
        lock (_gate)
        {
            if (Status is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted or DeviceWatcherStatus.Stopping)
                throw new InvalidOperationException("A method was called at an unexpected time. (the watcher is running)");
            Status = DeviceWatcherStatus.Started;
        }
        _ = Task.Run(() =>
        {
            foreach (DeviceInformation device in _present())
            {
                if (Status != DeviceWatcherStatus.Started) return;
                Added?.Invoke(this, device);
            }
            lock (_gate)
            {
                if (Status != DeviceWatcherStatus.Started) return;
                Status = DeviceWatcherStatus.EnumerationCompleted;
            }
            EnumerationCompleted?.Invoke(this, null!);
        });
    }

    public void Stop()
    {
        lock (_gate)
        {
            if (Status is not (DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted))
                throw new InvalidOperationException("A method was called at an unexpected time. (the watcher is not running)");
            Status = DeviceWatcherStatus.Stopping;
        }
        _ = Task.Run(() =>
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null!);
        });
    }
}
