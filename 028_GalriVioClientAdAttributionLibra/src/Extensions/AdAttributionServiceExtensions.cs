using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Models;
using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Extensions;

public static class AdAttributionServiceExtensions
{
    /// <summary>
    /// Registers the attribution options and the auth + RevenueCat host that the attribution
    /// chain reads. The host resolves IAuthService and IRevenueCatService, which the auth library
    /// registers.
    /// </summary>
    public static IServiceCollection AddAdAttribution(this IServiceCollection services)
    {
        services.AddOptions<AdAttributionOptions>();

        // TryAdd keeps a host that the app registered earlier.
        services.TryAddSingleton<IAttributionHost, AuthAttributionHostAdapter>();
        return services;
    }
}
