using GalriVio.Client.NotificationLibrary.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.NotificationLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations the app host calls for the notification library.
/// </summary>
public static class NotificationUiExtensions
{
    public static IServiceCollection AddNotificationLibraryUI(this IServiceCollection services)
    {
        return services.AddNotificationServices();
    }
}
