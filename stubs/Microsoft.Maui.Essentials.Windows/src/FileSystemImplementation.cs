// Stands in for MAUI Essentials' Windows FileSystem of an unpackaged app: folders under the local application data folder.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Essentials.Windows;

sealed class FileSystemImplementation(string packageName) : IFileSystem
{
    readonly string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), packageName);

    /// <summary>
    /// Reading either folder's path creates the folder if it is missing.
    /// </summary>
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(root, "Data")).FullName;

    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(root, "Cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(PackagePath(filename)));

    static string PackagePath(string filename)
    {
        ArgumentNullException.ThrowIfNull(filename);
        return Path.Combine(AppContext.BaseDirectory, filename.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
    }
}
