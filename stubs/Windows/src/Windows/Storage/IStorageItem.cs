// Stands in for Windows.Storage.IStorageItem of the Windows SDK projection: a file or folder.
namespace Windows.Storage;

public interface IStorageItem
{
    string Name { get; }

    string Path { get; }
}
