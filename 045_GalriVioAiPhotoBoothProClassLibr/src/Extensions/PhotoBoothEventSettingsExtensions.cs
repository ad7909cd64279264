/*
 * Adds the booth's event-mode tab to the event settings UI. It registers a view model for the tab
 * and a singleton descriptor holding the id, label key, order 1 and the EventSettingsMode
 * component.
 */
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.EventSettings;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// Booth-specific EventSettings UI'sini engine'e takiyor — her ürün kendi EventMode
/// sekmesini ekler.
/// </summary>
public static class PhotoBoothEventSettingsExtensions
{
    public static IServiceCollection AddPhotoBoothEventSettingsUi(this IServiceCollection services)
    {
        // Transient, so each resolution creates a fresh view model.
        services.AddTransient<EventSettingsModeViewModel>();
        services.AddSingleton(new EventSettingsTabInfo
        {
            Id = "mode",
            LabelKey = "EventMode",
            Order = 1,
            ComponentType = typeof(EventSettingsMode)
        });

        return services;
    }
}
