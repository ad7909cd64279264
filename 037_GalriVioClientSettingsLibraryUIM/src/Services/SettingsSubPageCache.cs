/*
 * Creates settings sub-page views on demand from SettingsPageViewModel.SettingsSubPageInfos
 * through the service provider, and keeps one view per id. Ids are compared trimmed and
 * lower-cased. A new view gets its view model as binding context and, when that view model is a
 * sub-page view model, a data refresh. EvictExcept and Clear drop cached views and dispose any
 * disposable binding context.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

using Microsoft.Maui.Controls;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System;
using Microsoft.Extensions.DependencyInjection;


namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

public sealed class SettingsSubPageCache : ISettingsSubPageCache
{
    private readonly IServiceProvider _sp;
    private readonly ConcurrentDictionary<string, ContentView> _cache
        = new();

    public SettingsSubPageCache(IServiceProvider sp) => _sp = sp;

    /// <summary>
    /// For example, " Camera " and "camera" share one cache entry.
    /// </summary>
    private static string Key(string id) => id?.Trim().ToLowerInvariant();

    public bool TryGet(string id, out ContentView view) => _cache.TryGetValue(Key(id), out view);

    public ContentView GetOrCreate(string id)
    {
        var key = Key(id);
        // ConcurrentDictionary.GetOrAdd may run the factory more than once under contention and
        // keep only one result, so an extra view and view model can be resolved but never cached.
        return _cache.GetOrAdd(key, _ =>
        {
            // The info lookup uses the untrimmed id, compared case-insensitively, unlike the cache
            // key.
            var info = SettingsPageViewModel.SettingsSubPageInfos.FirstOrDefault(x => x.Id?.Equals(id, StringComparison.OrdinalIgnoreCase) == true)
                ?? throw new ArgumentException("No sub-page found for ID: " + id);

            if (info.SubPageType is null)
                throw new InvalidOperationException(
                    $"SubPageType is null for sub-page id '{id}'. Blazor-only sub-pages must be navigated via NavigationManager, not loaded through SettingsSubPageCache.");
            // The registered service must be a ContentView, or this cast throws.
            var view = (ContentView)_sp.GetRequiredService(info.SubPageType);
            if (info.ViewModelType is not null)
            {
                var vm = _sp.GetRequiredService(info.ViewModelType);
                view.BindingContext = vm;
                if (vm is ISettingsSubPageViewModel svm)
                    svm.RefreshData();
            }
            return view;
        });
    }

    public IReadOnlyDictionary<string, ContentView> All => _cache;

    public void EvictExcept(string activeId)
    {
        var key = Key(activeId);
        foreach (var entry in _cache)
        {
            if (entry.Key == key) continue;
            // Removing while enumerating is allowed for ConcurrentDictionary. A failed TryRemove
            // means another caller already removed the entry, so it is not disposed here.
            if (!_cache.TryRemove(entry.Key, out var removed)) continue;
            if (removed.BindingContext is IDisposable disposable) disposable.Dispose();
            removed.BindingContext = null;
        }
    }

    public void Clear()
    {
        foreach (var entry in _cache)
        {
            if (entry.Value.BindingContext is IDisposable disposable) disposable.Dispose();
            entry.Value.BindingContext = null;
        }
        _cache.Clear();
    }
}
