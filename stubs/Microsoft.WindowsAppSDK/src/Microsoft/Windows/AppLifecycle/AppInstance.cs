// Stands in for Microsoft.Windows.AppLifecycle.AppInstance of the Windows App SDK (the restart the code
// calls): starts the app again with the given arguments and ends this process. It returns only when the
// new process could not be started.
using System.Diagnostics;
using System.Reflection;

namespace Microsoft.Windows.AppLifecycle;

public sealed class AppInstance
{
    private AppInstance()
    {
    }

    public static AppRestartFailureReason Restart(string arguments)
    {
        var processPath = Environment.ProcessPath;
        if (string.IsNullOrEmpty(processPath)) return AppRestartFailureReason.Other;

        var commandLine = arguments ?? string.Empty;
        // Under the dotnet host the app is its entry assembly, which goes first on the command line.
        if (string.Equals(Path.GetFileNameWithoutExtension(processPath), "dotnet", StringComparison.OrdinalIgnoreCase))
        {
            var entry = Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrEmpty(entry)) return AppRestartFailureReason.Other;
            commandLine = "\"" + entry + "\" " + commandLine;
        }

        try
        {
            using var started = Process.Start(new ProcessStartInfo(processPath, commandLine) { UseShellExecute = false });
            if (started is null) return AppRestartFailureReason.Other;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            return AppRestartFailureReason.Other;
        }

        Environment.Exit(0);
        return AppRestartFailureReason.Other;
    }
}
