// Stands in for Windows.ApplicationModel.StartupTask of the Windows SDK projection. Startup tasks
// are declared in an app package; the stand-in host runs the app unpackaged, so, as on Windows
// without package identity, looking one up fails.
using Windows.Foundation;

namespace Windows.ApplicationModel;

public sealed class StartupTask
{
    private StartupTask()
    {
    }

    public StartupTaskState State { get; }

    public static IAsyncOperation<StartupTask> GetAsync(string taskId) =>
        TaskAsyncOperation<StartupTask>.Failed(Package.NoPackage());

    public IAsyncOperation<StartupTaskState> RequestEnableAsync() =>
        TaskAsyncOperation<StartupTaskState>.Failed(Package.NoPackage());

    public void Disable() => throw Package.NoPackage();
}
