/*
 * Registers the playlist session-settings tab: its view model as transient, so each resolution
 * gets a new instance, the playlist player as one shared singleton, and a fixed tab descriptor.
 */
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Run.Session;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;

public static class AudioSettingsUiExtensions
{
    public static IServiceCollection AddAudioSettingsUi(
        this IServiceCollection services)
    {
        services.AddTransient<SessionSettingsPlaylistViewModel>();
        services.AddSingleton<SessionPlaylistPlayer>();

        // Registered as a ready-made instance, so every resolution returns this same descriptor
        // object.
        services.AddSingleton(
            new SessionSettingsTabInfo
            {
                Id = "playlist",
                LabelKey = "PlaylistTab",
                Order = 40,
                ComponentType = typeof(SessionSettingsPlaylistTab)
            });

        return services;
    }
}
