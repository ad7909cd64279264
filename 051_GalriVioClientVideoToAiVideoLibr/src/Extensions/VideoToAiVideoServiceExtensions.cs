/*
 * Registers the video-to-AI-video repositories, services, cloud sync services and selection
 * coordinator through TryAddSingletonService, then adds the session transformer and a layer type
 * description for the UI. The layer entry is keyed "VideoToAiVideo" and ordered at 40. It is
 * flagged as using capture, needing the server and producing video. It accepts the GifVideo
 * template type and is tied to the "aifeatures" feature. The same collection is returned, so
 * further registrations can follow in one chain.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.VideoToAiVideoLibrary.Extensions
{
    /// <summary>
    /// Extension methods for registering VideoToAiVideo services in DI
    /// </summary>
    public static class VideoToAiVideoServiceExtensions
    {
        /// <summary>
        /// Adds all VideoToAiVideo services to the service collection.
        /// </summary>
        /// <param name="services">The service collection to add services to</param>
        /// <returns>The service collection for method chaining</returns>
        public static IServiceCollection AddVideoToAiVideoServices(this IServiceCollection services)
        {
            // Register repositories
            services.TryAddSingletonService<VideoToAiVideoRepository>();
            services.TryAddSingletonService<VideoToAiVideoEventJunctionRepository>();
            services.TryAddSingletonService<VideoToAiVideoResultRepository>();

            // Register services
            services.TryAddSingletonService<VideoToAiVideoResultService>();
            services.TryAddSingletonService<VideoToAiVideoService>();
            // One cloud sync service is registered for each of the three repositories above,
            // paired by name: effects, event junctions and results.
            services.TryAddSingletonService<VideoToAiVideoCloudSyncService>();
            services.TryAddSingletonService<VideoToAiVideoEventJunctionCloudSyncService>();
            services.TryAddSingletonService<VideoToAiVideoResultCloudSyncService>();

            // Register global selection coordinator
            services.TryAddSingletonService<VideoToAiVideoSessionSelection>();

            // Register transformer instances
            services.AddSessionMediaTransformer<VideoToAiVideoSessionTransformer>();

            // Register layer type for UI consumption
            services.AddLayerType(new LayerTypeInfo
            {
                Key = "VideoToAiVideo",
                DisplayName = "Video to AI Video",
                Order = 40,
                GradientStart = "#f6d365",
                GradientEnd = "#fda085",
                ThumbnailGradientStart = "#D0D0D0",
                ThumbnailGradientEnd = "#E8E8E8",
                IconSvg = "<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round'><rect x='2' y='4' width='20' height='16' rx='2'/><polygon points='10 8 16 12 10 16'/></svg>",
                TemplateTypes = new[] { "GifVideo" },
                UsesCapture = true,
                RequiresServer = true,
                ProducesVideo = true,
                RequiredFeature = "aifeatures"
            });

            return services;
        }
    }
}
