/*
 * Registers the face swap feature with a dependency injection container. It adds the repositories,
 * the cloud sync services and the feature services one by one through TryAddSingletonService. It
 * then adds a session media transformer, describes a "FaceSwap" layer type and adds a preview
 * provider for that layer. The method returns the collection it was given, so calls can be
 * chained.
 */
using GalriVio.Client.FaceSwapLibrary.Repositories;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.FaceSwapLibrary.Extensions;

public static class FaceSwapServiceExtensions
{
    public static IServiceCollection AddFaceSwapServices(
       this IServiceCollection services)
    {


        // Each type is passed to TryAddSingletonService as a type argument only, so the container
        // builds it and fills its constructor dependencies from other registrations.
        services.TryAddSingletonService<FaceSwapTargetRepository>();
        services.TryAddSingletonService<FaceSwapGalleryRepository>();
        services.TryAddSingletonService<FaceSwapGalleryEventJunctionRepository>();
        services.TryAddSingletonService<FaceSwapTargetGalleryJunctionRepository>();
        services.TryAddSingletonService<FaceSwapGenerateResultRepository>();


        services.TryAddSingletonService<FaceSwapGalleryCloudSyncService>();
        services.TryAddSingletonService<FaceSwapGalleryEventJunctionCloudSyncService>();
        services.TryAddSingletonService<FaceSwapTargetGalleryJunctionCloudSyncService>();
        services.TryAddSingletonService<FaceSwapResultCloudSyncService>();
        services.TryAddSingletonService<FaceSwapTargetCloudSyncService>();


        services.TryAddSingletonService<FaceSwapTargetService>();
        services.TryAddSingletonService<FaceSwapGalleryService>();
        services.TryAddSingletonService<FaceSwapResultService>();
        services.TryAddSingletonService<FaceSwapSessionSelection>();
         // Session-based pipeline
        services.AddSessionMediaTransformer<FaceSwapSessionTransformer>();

        // The descriptor limits the layer to "Photo" templates and sets the flags for capture use,
        // server use and the "aifeatures" feature key. The key, label key, order and colour
        // strings are passed through unchanged.
        services.AddLayerType(new LayerTypeInfo
        {
            Key = "FaceSwap",
            DisplayName = "Face Swap",
            Order = 10,
            GradientStart = "#CE9FFC",
            GradientEnd = "#7367F0",
            OutlineColor = "#B07CF0",
            IconSvg = "<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round'><circle cx='12' cy='8' r='5'/><path d='M20 21a8 8 0 10-16 0'/></svg>",
            TemplateTypes = new[] { "Photo" },
            UsesCapture = true,
            RequiresServer = true,
            RequiredFeature = "aifeatures",
            OutputLabelKey = "FaceSwap"
        });

        services.AddLayerPreviewProvider<FaceSwapLayerPreviewProvider>();

        // The same instance that came in is returned, so registration calls can be chained.
        return services;
    }
}
