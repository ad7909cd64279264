using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Extensions;

public static class FoundationUiServiceExtensions
{
    /// <summary>
    /// Registers the shared UI services (toasts, texts, theme, media server, update notice, UI
    /// dispatcher). TryAdd: a registration made before this call wins, and a second call adds nothing.
    /// </summary>
    public static IServiceCollection AddFoundationUi(this IServiceCollection services)
    {
        services.TryAddSingleton<ToastService>();
        services.TryAddSingleton<FoundationL10n>();
        services.TryAddSingleton<ProductThemeState>();
        services.TryAddSingleton<BlazorMediaHelperService>();
        services.TryAddSingleton<ProductIconCache>();
        services.TryAddSingleton<AppUpdateService>();
        services.TryAddSingleton<IUiDispatcher, MauiUiDispatcher>();
        return services;
    }
}
