/*
 * Registers this library's dependencies in one call: first the AI effect library's services, then
 * this library's repositories, result, main and cloud sync services, and the session selection as
 * singletons through TryAddSingletonService. It then adds the session media transformer through
 * its own helper and describes the "AiVideo" layer type for the layer editor. The same collection
 * is returned, so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.AiEffectLibrary.Extensions;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;

namespace GalriVio.Client.AiMotionVideoLibrary.Extensions;

public static class AiMotionVideoServiceExtensions
{
    public static IServiceCollection AddAiMotionVideoServices(this IServiceCollection services)
    {
        // The effect library's registrations are pulled in here, so a host only needs to call this
        // one method to get both libraries.
        services.AddAiEffectServices();

        // Register Transformer repositories & services
        services.TryAddSingletonService<AiMotionVideoRepository>();
        services.TryAddSingletonService<AiMotionVideoEventJunctionRepository>();
        services.TryAddSingletonService<AiMotionVideoResultRepository>();

        services.TryAddSingletonService<AiMotionVideoResultService>();
        services.TryAddSingletonService<AiMotionVideoService>();
        services.TryAddSingletonService<AiMotionVideoCloudSyncService>();
        services.TryAddSingletonService<AiMotionVideoEventJunctionCloudSyncService>();
        services.TryAddSingletonService<AiMotionVideoResultCloudSyncService>();

        // Register Session Transformer
        services.TryAddSingletonService<AiMotionVideoSessionSelection>();
        // The session transformer goes through AddSessionMediaTransformer rather than
        // TryAddSingletonService, so its lifetime and registration rules come from that helper.
        services.AddSessionMediaTransformer<AiMotionVideoSessionTransformer>();

        // The layer is offered only for "Photo" templates. It takes input from the Capture, Effect
        // or FaceSwap sources, is flagged as needing capture and a server, produces video, and is
        // gated on the "aifeatures" feature key. Its Order value is 30.
        services.AddLayerType(new LayerTypeInfo
        {
            Key = "AiVideo",
            DisplayName = "AI Video",
            Order = 30,
            GradientStart = "#a18cd1",
            GradientEnd = "#fbc2eb",
            OutlineColor = "#C090E0",
            IconSvg = "<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round'><rect x='2' y='4' width='20' height='16' rx='2'/><polygon points='10 8 16 12 10 16'/></svg>",
            TemplateTypes = new[] { "Photo" },
            UsesCapture = true,
            RequiresServer = true,
            ProducesVideo = true,
            RequiredFeature = "aifeatures",
            InputSourceKeys = new[] { "Capture", "Effect", "FaceSwap" },
            OutputLabelKey = "AIVideo"
        });

        return services;
    }
}
