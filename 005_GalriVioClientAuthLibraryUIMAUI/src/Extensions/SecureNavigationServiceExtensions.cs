/*
 * Registers a navigation service type as a singleton that is built from the container and started
 * on first resolution. The same instance is exposed through ISecureNavigationService and
 * IShellRecreator, next to an AuthShell singleton.
 */
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Extensions;

/// <summary>
/// Guvenli navigasyon servisinin DI kayitlari.
/// </summary>
public static class SecureNavigationServiceExtensions
{
    /// <summary>
    /// AuthShell, verilen navigasyon servisi ve onun ISecureNavigationService / IShellRecreator
    /// arayuzlerini kaydeder.
    /// </summary>
    public static IServiceCollection AddSecureNavigation<TNavigation>(this IServiceCollection services)
        where TNavigation : SecureNavigationServiceBase
    {
        // TryAdd leaves in place an AuthShell the host has already registered.
        services.TryAddSingleton<AuthShell>(_ => new AuthShell());

        // Navigasyon servisi olusturulup baslatilir
        services.AddSingleton<TNavigation>(sp =>
        {
            // ActivatorUtilities fills the constructor parameters of TNavigation from the
            // container, so TNavigation needs no registration of its own.
            var nav = ActivatorUtilities.CreateInstance<TNavigation>(sp);
            // Start runs once, when the singleton is first resolved, whether directly or through
            // either interface below.
            nav.Start();
            return nav;
        });

        // The explicit casts require TNavigation to implement both interfaces, and both forward to
        // the one TNavigation instance.
        services.AddSingleton<ISecureNavigationService>(sp => (ISecureNavigationService)sp.GetRequiredService<TNavigation>());

        services.AddSingleton<GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces.IShellRecreator>(sp => (GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces.IShellRecreator)sp.GetRequiredService<TNavigation>());

        return services;
    }
}
