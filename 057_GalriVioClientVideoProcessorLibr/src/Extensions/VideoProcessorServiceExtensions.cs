/*
 * Registers the video pipeline's dependencies in order: image-processor services, then singleton
 * ffmpeg runner, ffprobe service and ffmpeg environment. It then adds a video file repository
 * bound to the given storage path and the auth reader, plus the shared video processor, HTTP
 * client support and cloud sync. Last comes a file-type mapper built from the image local service,
 * the video processor and every registered AdditionalFileProcessor. TryAdd keeps any earlier
 * registration for the same service type.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Interfaces.Pipeline;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Services;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Services.Pipeline;
using Microsoft.Extensions.Logging;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Extensions;

public static class VideoProcessorServiceExtensions
{
    /// <summary>
    /// Registers the video processor services.
    /// </summary>
    public static IServiceCollection AddVideoProcessorServices(this IServiceCollection services, string localFileStoragePath)
    {
        // Image processing services
        services.AddImageProcessorServices(localFileStoragePath);

        // Pipeline runtime + media services
        services.TryAddSingleton<IFfmpegRunner, FfmpegRunner>();
        services.TryAddSingleton<IFfprobeService, FfprobeService>();
        // The Windows environment is registered without a platform check, so an IFfmpegEnvironment
        // registered before this call takes precedence.
        services.TryAddSingleton<IFfmpegEnvironment, WindowsFfmpegEnvironment>();

        // Repositories
        services.TryAddSingleton<VideoFileRepository>(provider => new VideoFileRepository(
            provider.GetRequiredService<ILogger<VideoFileRepository>>(),
            localFileStoragePath,
            provider.GetRequiredService<IAuthReadOnly>()));

        // Shared processor services
        services.TryAddSingleton<IVideoProcessorService, VideoProcessorService>();

        // Cloud Sync
        services.AddHttpClient();
        services.TryAddSingleton<VideoCloudSyncService>();

        // File Management
        services.TryAddSingleton<FileTypeMauiMapper>(sp => new FileTypeMauiMapper(
            sp.GetRequiredService<ImageProcessorLocalService>(),
            sp.GetRequiredService<IVideoProcessorService>(),
            null,
            sp.GetServices<AdditionalFileProcessor>()));
        // Resolving through the concrete registration makes IFileTypeMapper and FileTypeMauiMapper
        // return the same singleton rather than two separate mappers.
        services.TryAddSingleton<IFileTypeMapper>(sp => sp.GetRequiredService<FileTypeMauiMapper>());

        return services;
    }
}
