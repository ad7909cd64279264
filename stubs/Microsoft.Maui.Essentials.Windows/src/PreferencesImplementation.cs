// Stands in for MAUI Essentials' Windows Preferences of an unpackaged app: one JSON file per shared name in the app data folder.
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Essentials.Windows;

sealed class PreferencesImplementation(IFileSystem fileSystem) : IPreferences
{
    readonly ConcurrentDictionary<string, JsonFileStore> stores = new();

    public bool ContainsKey(string key, string? sharedName = null) => Store(sharedName).ContainsKey(key);

    public void Remove(string key, string? sharedName = null) => Store(sharedName).Remove(key);

    public void Clear(string? sharedName = null) => Store(sharedName).Clear();

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        // A null value removes the key for any T here, while MAUI's Preferences rejects an
        // unsupported T before looking at the value.
        var text = value switch
        {
            null => null,
            string s => s,
            bool b => b ? "true" : "false",
            int i => i.ToString(CultureInfo.InvariantCulture),
            long l => l.ToString(CultureInfo.InvariantCulture),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
            DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
            _ => throw new NotSupportedException($"Value type {typeof(T)} is not supported by Preferences."),
        };
        if (text is null)
            Store(sharedName).Remove(key);
        else
            Store(sharedName).Set(key, text);
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        // A missing key returns defaultValue before T is checked, so an unsupported T throws only
        // when the key is stored; MAUI checks the type first and throws either way.
        if (!Store(sharedName).TryGet(key, out var text) || text is null)
            return defaultValue;
        var inv = CultureInfo.InvariantCulture;
        object? value = typeof(T) switch
        {
            var t when t == typeof(string) => text,
            var t when t == typeof(bool) => bool.TryParse(text, out var b) ? b : null,
            var t when t == typeof(int) => int.TryParse(text, NumberStyles.Integer, inv, out var i) ? i : null,
            var t when t == typeof(long) => long.TryParse(text, NumberStyles.Integer, inv, out var l) ? l : null,
            var t when t == typeof(double) => double.TryParse(text, NumberStyles.Float, inv, out var d) ? d : null,
            var t when t == typeof(float) => float.TryParse(text, NumberStyles.Float, inv, out var f) ? f : null,
            var t when t == typeof(DateTime) => long.TryParse(text, NumberStyles.Integer, inv, out var bin) ? DateTime.FromBinary(bin) : null,
            var t when t == typeof(DateTimeOffset) => DateTimeOffset.TryParse(text, inv, DateTimeStyles.RoundtripKind, out var o) ? o : null,
            _ => throw new NotSupportedException($"Value type {typeof(T)} is not supported by Preferences."),
        };
        return value is T typed ? typed : defaultValue;
    }

    JsonFileStore Store(string? sharedName) => stores.GetOrAdd(sharedName ?? string.Empty, name =>
        new JsonFileStore(Path.Combine(fileSystem.AppDataDirectory, name.Length == 0 ? "preferences.json" : $"preferences.{name}.json")));
}
