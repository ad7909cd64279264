/*
 * Adds the library's setup options to a service collection, with a private marker singleton that
 * makes the registration happen only once.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.FirebaseLibrary.UI.MAUI.Extensions;

public static class FirebaseServiceExtensions
{
    public static IServiceCollection AddFirebase(this IServiceCollection services)
    {
        // On a repeat call the marker is found and nothing more is added.
        if (services.Any(d => d.ServiceType == typeof(FirebaseRegistered)))
        {
            return services;
        }

        services.AddSingleton<FirebaseRegistered>();
        services.AddOptions<Models.FirebaseSetupOptions>();
        return services;
    }

    private sealed class FirebaseRegistered;
}
