/*
 * Registers the render chain as singletons: the plan registry, the encoder capabilities, an
 * FFmpeg-based plan executor and the video render service. Each uses TryAddSingleton, so a
 * registration made earlier for the same service type wins, and a second call adds nothing.
 */
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Interfaces.Pipeline;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Services;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Services.Pipeline;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Extensions
{
    public static class VideoRenderServiceExtensions
    {
        /// <summary>
        /// Render zinciri servislerini TryAdd ile tekil olarak kaydeder.
        /// </summary>
        public static IServiceCollection AddVideoRenderServices(this IServiceCollection services)
        {
            // Each TryAdd checks only its own service type, so the order of these four lines has
            // no effect on the result.
            services.TryAddSingleton<IRenderPlanRegistry, RenderPlanRegistry>();
            services.TryAddSingleton<IEncoderCapabilities, EncoderCapabilities>();
            services.TryAddSingleton<IRenderPlanExecutor, FfmpegRenderPlanExecutor>();
            services.TryAddSingleton<IVideoRenderService, VideoRenderService>();
            return services;
        }
    }
}
