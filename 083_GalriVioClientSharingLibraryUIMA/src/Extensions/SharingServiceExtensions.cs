/*
 * Extension methods let the host register sharing and gallery actions and add the event gallery
 * view model. Actions can be passed either as finished instances or as factories that run against
 * the service provider. Each action call adds another singleton registration, so several actions
 * of the same type build up rather than replace each other.
 */
using GalriVio.Client.InAppLibrary.Models;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Extensions;

public static class SharingServiceExtensions
{
    /// <summary>
    /// The given instance is registered as is and shared by every consumer.
    /// </summary>
    public static IServiceCollection AddSharingAction(this IServiceCollection services, SharingActionInfo action)
    {
        return services.AddSingleton(action);
    }

    public static IServiceCollection AddGalleryAction(this IServiceCollection services, GalleryActionInfo action)
    {
        return services.AddSingleton(action);
    }

    /// <summary>
    /// The container calls the factory once, on first resolution, so it can pull other services to
    /// build the action.
    /// </summary>
    public static IServiceCollection AddGalleryAction(this IServiceCollection services, Func<IServiceProvider, GalleryActionInfo> factory)
    {
        return services.AddSingleton(factory);
    }

    public static IServiceCollection AddSharingAction(this IServiceCollection services, Func<IServiceProvider, SharingActionInfo> factory)
    {
        return services.AddSingleton(factory);
    }

    public static IServiceCollection AddEventGallery(this IServiceCollection services)
    {
        // TryAddTransient skips the registration if the view model type is already registered. A
        // repeated call, or an earlier custom registration, therefore wins. Each resolution
        // creates a new view model.
        services.TryAddTransient<EventGalleryPageViewModel>();
        return services;
    }
}
