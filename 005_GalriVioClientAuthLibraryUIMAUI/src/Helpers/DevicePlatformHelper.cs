using Microsoft.Maui.Storage;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Helpers;

/// <summary>
/// Device-side setup that runs once the host's service provider is built.
/// </summary>
public static class DevicePlatformHelper
{
    /// <summary>
    /// Makes sure the app's data and cache folders on the device exist before media is written
    /// to them. CreateDirectory does nothing for a folder that is already there.
    /// </summary>
    public static void CreateMediaFolders(IServiceProvider services)
    {
        Directory.CreateDirectory(FileSystem.AppDataDirectory);
        Directory.CreateDirectory(FileSystem.CacheDirectory);
    }
}
