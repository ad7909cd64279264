using System.Diagnostics;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;

/// <summary>
/// Clears old app files (the logs) at startup: the host builds it once while registering
/// services, and the sweep then runs in the background.
/// </summary>
public sealed class AppCleanupService
{
    private readonly AppCleanupOptions _options;

    public AppCleanupService(AppCleanupOptions options)
    {
        _options = options;
        _ = Task.Run(DeleteOldFiles);
    }

    private void DeleteOldFiles()
    {
        if (!Directory.Exists(_options.Folder)) return;

        DateTime cutoff = DateTime.UtcNow - _options.MaxAge;
        foreach (string file in Directory.EnumerateFiles(_options.Folder, "*", SearchOption.AllDirectories))
        {
            try
            {
                if (File.GetLastWriteTimeUtc(file) < cutoff)
                    File.Delete(file);
            }
            catch (Exception ex)
            {
                // A file that cannot be deleted now (in use, no access) is left for the next start.
                Trace.WriteLine($"[AppCleanup] {file}: {ex.Message}");
            }
        }
    }
}
