// Stands in for Windows.ApplicationModel.StartupTask of the Windows SDK projection. Startup tasks
// are declared in an app package and Windows keeps each one's state; the stand-in host keeps it in
// a file of the app's data folder (<LocalApplicationData>/<app>/StartupTasks/<task id>), so the
// state a task is set to (enabled, disabled) holds for the next lookup and the next run. A task
// never set is disabled. There is no user or policy here to override it.
using System.Reflection;
using Windows.Foundation;

namespace Windows.ApplicationModel;

public sealed class StartupTask
{
    private readonly string _stateFile;

    private StartupTask(string taskId)
    {
        string appName = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
        _stateFile = global::System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            appName, "StartupTasks", taskId);
    }

    public StartupTaskState State =>
        File.Exists(_stateFile) && Enum.TryParse(File.ReadAllText(_stateFile).Trim(), out StartupTaskState state)
            ? state
            : StartupTaskState.Disabled;

    public static IAsyncOperation<StartupTask> GetAsync(string taskId) =>
        TaskAsyncOperation<StartupTask>.FromResult(new StartupTask(taskId));

    public IAsyncOperation<StartupTaskState> RequestEnableAsync()
    {
        Save(StartupTaskState.Enabled);
        return TaskAsyncOperation<StartupTaskState>.FromResult(State);
    }

    public void Disable() => Save(StartupTaskState.Disabled);

    private void Save(StartupTaskState state)
    {
        Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(_stateFile)!);
        File.WriteAllText(_stateFile, state.ToString());
    }
}
