using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Data.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SessionManagementLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations of the session management UI library.
/// </summary>
public static class SessionManagementUiExtensions
{
    /// <summary>
    /// Registers the session engine with its repository, and the user activity monitor (one per
    /// app; it owns the inactivity timer).
    /// </summary>
    public static IServiceCollection AddSessionManagementLibraryUI(this IServiceCollection services)
    {
        services.AddSingleton<SessionRepository>();
        services.AddSingleton<SessionCloudSyncService>();
        services.AddSingleton<SessionManagerService>();
        services.AddSingleton<UserActivityMonitor>();
        return services;
    }
}
