/*
 * Registers the local notification repository and the notification service as singletons, so every
 * consumer resolving either gets one shared instance.
 */
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.NotificationLibrary.Interfaces;
using GalriVio.Client.NotificationLibrary.Repositories;
using GalriVio.Client.NotificationLibrary.Services;

namespace GalriVio.Client.NotificationLibrary.Extensions;

public static class NotificationServiceExtensions
{
    public static IServiceCollection AddNotificationServices(this IServiceCollection services)
    {
        services.AddSingleton<NotificationLocalRepository>();
        services.AddSingleton<INotificationService, NotificationService>();

        // Returns the same collection so registrations can be chained.
        return services;
    }
}
