/*
 * Points the static LocalDataWipe helper at the app's storage folder and registers the wipe
 * service as a singleton.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;

public static class LocalDataWipeExtensions
{
    /// <summary>Sets the local data folder and registers <see cref="ILocalDataWipeService"/>.</summary>
    public static IServiceCollection AddLocalDataWipe(this IServiceCollection services, string storageFolder)
    {
        // Set during registration, so the folder is already in place when the service is first
        // resolved.
        LocalDataWipe.SetDataFolder(storageFolder);
        services.AddSingleton<ILocalDataWipeService, LocalDataWipeService>();
        return services;
    }
}
