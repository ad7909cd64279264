/*
 * Registers the realtime connection factory as one shared instance for dependency injection; the
 * connections it creates are not registered themselves.
 */
using GalriVio.Client.RealtimeLibrary.Interfaces;
using GalriVio.Client.RealtimeLibrary.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.RealtimeLibrary;

public static class RealtimeServiceExtensions
{
    public static IServiceCollection AddRealtimeConnections(this IServiceCollection services)
    {
        // TryAdd keeps a factory that a host registered earlier.
        services.TryAddSingleton<IRealtimeConnectionFactory, RealtimeConnectionFactory>();
        // Returns the same collection so registrations can be chained.
        return services;
    }
}
