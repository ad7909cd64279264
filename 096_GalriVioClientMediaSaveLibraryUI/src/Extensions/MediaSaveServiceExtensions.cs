/*
 * Registers the default folder picker and the media save service as singletons, then points the
 * file-management library's static save handlers at that service. The service is looked up from
 * the running app's service provider each time a handler is called, not at registration, so the
 * handlers work only once the platform application exists.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.MediaSaveLibrary.UI.MAUI.Services;
using Microsoft.Maui;
using System;

namespace GalriVio.Client.MediaSaveLibrary.UI.MAUI.Extensions;

public static class MediaSaveServiceExtensions
{
    public static IServiceCollection AddMediaSave(this IServiceCollection services)
    {
        // The shared default picker instance is registered as-is, so resolving IFolderPicker
        // returns this same object.
        var pp = CommunityToolkit.Maui.Storage.FolderPicker.Default;

        // TryAdd keeps any IFolderPicker or MediaSaveService registered earlier instead of
        // replacing it.
        services.TryAddSingleton<CommunityToolkit.Maui.Storage.IFolderPicker>(pp);
        services.TryAddSingleton<GalriVio.Client.MediaSaveLibrary.UI.MAUI.Services.MediaSaveService>();

        // Each call to AddMediaSave overwrites these static delegates, so the last call decides
        // which service they use.
        GalriVio.Client.FileManagementLibrary.UI.MAUI.Services.MediaSaveService.SaveToGalleryHandler =
            (path, name, ct) => Resolve().SaveToGalleryAsync(path, name, ct);

        GalriVio.Client.FileManagementLibrary.UI.MAUI.Services.MediaSaveService.SaveFileHandler =
            (path, name, ct) => Resolve().SaveFileAsync(path, name, ct);

        GalriVio.Client.FileManagementLibrary.UI.MAUI.Services.MediaSaveService.SaveManyHandler =
            (paths, ct) => Resolve().SaveManyAsync(paths, ct);

        return services;
    }

    /// <summary>
    /// If there is no current application, the null-coalescing throw fires; GetRequiredService
    /// itself throws if the service was never registered.
    /// </summary>
    private static GalriVio.Client.MediaSaveLibrary.UI.MAUI.Services.MediaSaveService Resolve()
    {
        var app = IPlatformApplication.Current;
        return app?.Services.GetRequiredService<GalriVio.Client.MediaSaveLibrary.UI.MAUI.Services.MediaSaveService>()
               ?? throw new InvalidOperationException("Uygulama servis saglayicisi hazir degil (MediaSaveService cozulemedi).");
    }
}
