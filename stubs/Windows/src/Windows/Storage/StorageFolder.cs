// Stands in for Windows.Storage.StorageFolder of the Windows SDK projection: a folder, here a real
// folder on disk named by its path.
namespace Windows.Storage;

public sealed class StorageFolder : IStorageItem
{
    internal StorageFolder(string path) => Path = global::System.IO.Path.GetFullPath(path);

    public string Name => global::System.IO.Path.GetFileName(Path.TrimEnd(global::System.IO.Path.DirectorySeparatorChar));

    public string Path { get; }
}
