/*
 * Registers everything the AI effect feature needs in a dependency injection container: three
 * repositories and seven services as singletons through TryAddSingletonService, the session media
 * transformer, and a layer type entry describing the "Effect" layer. It returns the same
 * collection so the call can be chained with other registrations.
 */
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.AiEffectLibrary.Services;
using Microsoft.Extensions.DependencyInjection;
using static GalriVio.Client.MediaTransformersBaseLibrary.Extensions.SessionTransformerServiceExtensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;

namespace GalriVio.Client.AiEffectLibrary.Extensions;

/// <summary>
/// Extension methods for registering Ai Effect services.
/// </summary>
public static class AiEffectServiceExtensions
{
    /// <summary>
    /// Registers repositories (AiEffect, AiEffectEventJunction, AiEffectResult) and services.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddAiEffectServices(this IServiceCollection services)
    {
        // The three repositories cover effects, effect-to-event junctions and generation results.
        services.TryAddSingletonService<AiEffectRepository>();
        services.TryAddSingletonService<AiEffectEventJunctionRepository>();
        services.TryAddSingletonService<AiEffectResultRepository>();

        services.TryAddSingletonService<AiEffectResultService>();
        services.TryAddSingletonService<AiEffectService>();
        services.TryAddSingletonService<AiEffectCloudSyncService>();
        services.TryAddSingletonService<AiEffectEventJunctionCloudSyncService>();
        services.TryAddSingletonService<AiEffectResultCloudSyncService>();
        services.TryAddSingletonService<AiEffectSessionSelection>();
        services.TryAddSingletonService<AiEffectContentRejectionService>(); // AI effect prompt/reference-image content rejection tracking

        // Registered through AddSessionMediaTransformer rather than TryAddSingletonService, so it
        // follows the transformer library's own registration path.
        services.AddSessionMediaTransformer<AiEffectSessionTransformer>();

        // The layer entry ties the "Effect" key to the "AI Effect" label, limits it to "Photo"
        // templates and marks it as needing a capture, the server and the "aifeatures" feature;
        // OutputLabelKey names its output "AIEffect".
        services.AddLayerType(new LayerTypeInfo
        {
            Key = "Effect",
            DisplayName = "AI Effect",
            Order = 20,
            GradientStart = "#89F7FE", GradientEnd = "#66A6FF",
            OutlineColor = "#70B0F0",
            IconSvg = "<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round'><path d='M12 2L15.09 8.26 22 9.27 17 14.14 18.18 21.02 12 17.77 5.82 21.02 7 14.14 2 9.27 8.91 8.26z'/></svg>",
            TemplateTypes = new[] { "Photo" },
            UsesCapture = true,
            RequiresServer = true,
            RequiredFeature = "aifeatures",
            OutputLabelKey = "AIEffect",
        });

        return services;
    }
}
