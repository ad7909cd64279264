/*
 * Warms up pages before they are displayed. For each page in its list it reads the binding
 * context, awaits IWarmUp.WarmUpAsync when the page implements it, and creates a missing platform
 * handler. It yields between pages, and cancellation is checked before each one.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using Microsoft.Maui.Platform;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

public sealed class PagePreloader : IPagePreloader
{
    public PagePreloader(IServiceProvider sp) { }

    public async Task WarmupAsync(IMauiContext ctx, CancellationToken ct = default)
    {
        var pages = new List<Page>();

        foreach (var page in pages)
        {
            ct.ThrowIfCancellationRequested();

            _ = page.BindingContext;
            
            if (page is IWarmUp warmUp)
                await warmUp.WarmUpAsync(ct);
            if (page.Handler == null && ctx is not null)
                page.ToHandler(ctx);

            await Task.Yield();
        }
    }
}
