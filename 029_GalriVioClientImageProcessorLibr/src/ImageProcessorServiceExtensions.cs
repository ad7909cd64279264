namespace GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;

using GalriVio.Client.FileManagementLibrary.UI.MAUI.Extensions;
using GalriVio.Client.ImageProcessorLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

/// <summary>
/// Extension methods for registering ImageProcessor services in the dependency injection container.
/// </summary>
public static class ImageProcessorServiceExtensions
{
    /// <summary>
    /// Registers all ImageProcessor related services in the dependency injection container.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <param name="localFileStoragePath">The path to the local file storage directory.</param>
    /// <returns>The service collection to enable method chaining.</returns>
    public static IServiceCollection AddImageProcessorServices(this IServiceCollection services, string localFileStoragePath)
    {
        // File management services are registered first, with the same storage path as the image
        // repository.
        services.AddFileManagementServices(localFileStoragePath);

        // Register repositories
        services.TryAddSingleton<ImageFileRepository>(p =>
        {
            return new ImageFileRepository(
                p.GetRequiredService<ILogger<ImageFileRepository>>(),
                localFileStoragePath,
                p.GetRequiredService<GalriVio.Client.CommonLibrary.Interfaces.IAuthReadOnly>());
        });

        // Register Image Processor services
        services.TryAddSingleton<ImageProcessorLocalService>();

        // Register HTTP client factory for ImageCloudService
        services.AddHttpClient();

        // Register Image Cloud Sync service for cloud synchronization
        services.TryAddSingleton<ImageCloudSyncService>();

        return services;
    }
}
