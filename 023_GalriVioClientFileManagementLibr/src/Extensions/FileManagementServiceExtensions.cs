/*
 * Registers the file management services as singletons and returns the same collection so calls
 * can be chained. TryAddSingleton keeps any registration already present for a service type, so
 * implementations registered earlier take precedence.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Extensions
{
    public static class FileManagementServiceExtensions
    {
        public static IServiceCollection AddFileManagementServices(
            this IServiceCollection services,
            string? fileStoragePath)
        {
            services.TryAddSingleton<IFileResourceService, MauiFileResourceService>();
            services.TryAddSingleton<IFileSaver>(FileSaver.Default);
            // The factory resolves whichever IFileSaver is registered, default or earlier custom
            // one, and passes the captured storage path, which may be null.
            services.TryAddSingleton<IFileSaveService>(provider =>
                new FileSaveService(
                    provider.GetRequiredService<IFileSaver>(),
                    fileStoragePath));
            services.TryAddSingleton<FilePickerService>();
            services.TryAddSingleton<IFolderPicker>(FolderPicker.Default);
            services.TryAddSingleton<MediaSaveService>();

            return services;
        }
    }
}
