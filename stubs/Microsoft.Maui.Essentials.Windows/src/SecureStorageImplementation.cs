// Stands in for MAUI Essentials' Windows SecureStorage: Windows keeps these values encrypted; this machine's stand-in keeps them as plain text in a JSON file in the app data folder.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Essentials.Windows;

sealed class SecureStorageImplementation(IFileSystem fileSystem) : ISecureStorage
{
    readonly Lazy<JsonFileStore> store = new(() => new JsonFileStore(Path.Combine(fileSystem.AppDataDirectory, "securestorage.json")));

    public Task<string?> GetAsync(string key)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        return Task.FromResult(store.Value.TryGet(key, out var value) ? value : null);
    }

    public Task SetAsync(string key, string value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(value);
        store.Value.Set(key, value);
        return Task.CompletedTask;
    }

    public bool Remove(string key) => store.Value.Remove(key);

    public void RemoveAll() => store.Value.Clear();
}
