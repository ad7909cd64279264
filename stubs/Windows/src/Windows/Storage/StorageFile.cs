// Stands in for Windows.Storage.StorageFile of the Windows SDK projection: a file, here a real file
// on disk named by its path.
namespace Windows.Storage;

public sealed class StorageFile : IStorageItem
{
    internal StorageFile(string path) => Path = global::System.IO.Path.GetFullPath(path);

    public string Name => global::System.IO.Path.GetFileName(Path);

    public string Path { get; }
}
