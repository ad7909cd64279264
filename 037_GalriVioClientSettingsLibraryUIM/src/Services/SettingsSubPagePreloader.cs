/*
 * Warms the sub-page cache by creating every listed sub-page view. For views without a platform
 * handler, it builds one on the main thread with the given MAUI context.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;


namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

public sealed class SettingsSubPagePreloader : ISettingsSubPagePreloader
{
    private ISettingsSubPageCache _cache;

    public SettingsSubPagePreloader(ISettingsSubPageCache cache)
    {
        _cache = cache;
    }

    /// <summary>
    /// Tum alt sayfalari onceden olusturur ve handler'i olmayanlara ana is parcaciginda handler baglar.
    /// </summary>
    public async Task WarmupAsync(IMauiContext ctx, CancellationToken ct = default)
    {
        // Iterates a copy of the list. Cancellation is checked before each page, so a cancel
        // throws OperationCanceledException between pages, not inside one.
        foreach (var info in SettingsPageViewModel.SettingsSubPageInfos.ToArray())
        {
            ct.ThrowIfCancellationRequested();
            var view = _cache.GetOrCreate(info.Id);

            if (view.Handler is null)
                await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(()
                    => view.ToHandler(ctx));

            // Yields after each page so that other queued work can run between creations.
            await System.Threading.Tasks.Task.Yield();
        }
    }
}
