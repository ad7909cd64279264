using Microsoft.Maui.Controls;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Keeps the settings sub page views, by sub page id, between visits.
/// </summary>
public interface ISettingsSubPageCache
{
    bool TryGet(string id, out ContentView view);
    ContentView GetOrCreate(string id);
    IReadOnlyDictionary<string, ContentView> All { get; }
    void EvictExcept(string activeId);
    void Clear();
}
