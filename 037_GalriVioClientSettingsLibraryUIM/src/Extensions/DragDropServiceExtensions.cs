/*
 * Registers WindowsDragDropService as the one shared IDragDropService for the container and
 * returns the same collection so registrations can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;

public static class DragDropServiceExtensions
{
    public static IServiceCollection AddDragDropService(this IServiceCollection services)
    {
        services.AddSingleton<IDragDropService, WindowsDragDropService>();
        return services;
    }
}
