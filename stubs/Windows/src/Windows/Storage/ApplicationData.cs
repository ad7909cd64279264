// Stands in for Windows.Storage.ApplicationData of the Windows SDK projection: the app's data
// folders. They are real folders on disk, under the user's local application data folder
// (Environment.SpecialFolder.LocalApplicationData), in a folder named after the running app
// (its entry assembly), as a packaged app's <package>/LocalState is; made on first use.
using System.Reflection;

namespace Windows.Storage;

public sealed class ApplicationData
{
    private static readonly Lazy<ApplicationData> _current = new(() => new ApplicationData());

    private ApplicationData()
    {
        string appName = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
        string root = global::System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            appName, "LocalState");
        Directory.CreateDirectory(root);
        LocalFolder = new StorageFolder(root);
    }

    public static ApplicationData Current => _current.Value;

    public StorageFolder LocalFolder { get; }
}
