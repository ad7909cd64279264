// Stands in for the settings container that MAUI Essentials' Windows Preferences and SecureStorage keep: a JSON file of keys and text values.
using System.Text.Json;

namespace Microsoft.Maui.Essentials.Windows;

sealed class JsonFileStore(string path)
{
    readonly Lock gate = new();
    Dictionary<string, string>? values;

    public bool TryGet(string key, out string? value)
    {
        lock (gate)
            return Values.TryGetValue(key, out value);
    }

    public bool ContainsKey(string key)
    {
        lock (gate)
            return Values.ContainsKey(key);
    }

    public void Set(string key, string value)
    {
        lock (gate)
        {
            Values[key] = value;
            Save();
        }
    }

    public bool Remove(string key)
    {
        lock (gate)
        {
            if (!Values.Remove(key))
                return false;
            Save();
            return true;
        }
    }

    public void Clear()
    {
        lock (gate)
        {
            Values.Clear();
            Save();
        }
    }

    /// <summary>
    /// The file is read once, on first use; after that reads use the in-memory copy and each change
    /// rewrites the file.
    /// </summary>
    Dictionary<string, string> Values => values ??= File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? []
        : [];

    void Save()
    {
        var temp = path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(Values));
        File.Move(temp, path, overwrite: true);
    }
}
