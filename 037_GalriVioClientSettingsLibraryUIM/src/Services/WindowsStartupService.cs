/*
 * Reports and changes whether the app's startup task runs at sign-in, using the Windows
 * StartupTask API. The task id comes from options and falls back to a fixed id when it is missing
 * or blank. The check blocks while it waits for the task lookup. The setter is async void, so
 * callers cannot await it, and any error it hits is ignored.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using Microsoft.Extensions.Options;
using Windows.ApplicationModel;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services
{
    public class WindowsStartupService : IStartupService
    {
        private readonly string _taskId;

        public WindowsStartupService(IOptions<StartupTaskOptions>? options = null)
        {
            var taskId = options?.Value?.WindowsTaskId;
            _taskId = string.IsNullOrWhiteSpace(taskId) ? "GalriVioPhotoBoothStartup" : taskId!;
        }

        public bool IsRunOnStartupEnabled()
        {
            try
            {
                var startupTask = StartupTask.GetAsync(_taskId).AsTask().GetAwaiter().GetResult();
                // A task enabled by policy also counts as on, and any lookup error is reported as
                // off.
                return startupTask.State == StartupTaskState.Enabled ||
                       startupTask.State == StartupTaskState.EnabledByPolicy;
            }
            catch
            {
                return false;
            }
        }

        public async void SetRunOnStartup(bool enabled)
        {
            try
            {
                var startupTask = await StartupTask.GetAsync(_taskId);
                if (enabled)
                {
                    // If the user turned the task off in system settings, no enable request is
                    // made and the state stays DisabledByUser.
                    if (startupTask.State != StartupTaskState.DisabledByUser)
                    {
                        await startupTask.RequestEnableAsync();
                    }
                }
                else
                {
                    startupTask.Disable();
                }
            }
            catch
            {
                // ignore failures
            }
        }
    }
}
