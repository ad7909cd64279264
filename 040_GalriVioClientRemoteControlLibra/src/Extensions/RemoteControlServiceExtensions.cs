/*
 * Registers the remote-control pieces for dependency injection: one shared screen registry, the
 * realtime connections, the API-backed transport and the control service.
 */
using GalriVio.Client.RealtimeLibrary;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.RemoteControlLibrary.Extensions;

public static class RemoteControlServiceExtensions
{
    public static IServiceCollection AddRemoteControlServices(this IServiceCollection services)
    {
        services.TryAddSingleton<RemoteScreenRegistry>();
        services.AddRealtimeConnections();
        // TryAdd leaves any transport registered earlier in place, so the API transport is only
        // the fallback.
        services.TryAddSingleton<IRemoteControlTransport, ApiRemoteControlTransport>();
        services.TryAddSingleton<RemoteControlService>();
        return services;
    }
}
