/*
 * Registers the background remover's repository and result services, its session transformer, two
 * layer types and a gallery preview provider on the service collection. It returns the same
 * collection so calls can be chained.
 */
using GalriVio.Client.BackgroundRemoverLibrary.Repositories;
using GalriVio.Client.BackgroundRemoverLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.BackgroundRemoverLibrary.Extensions;

public static class BackgroundRemoverServiceExtensions
{
    /// <summary>
    /// The Key values "BgRemoval" and "GreenScreen" given to the two layer types must match the
    /// AiLayer and GreenScreenLayer constants in BackgroundRemoverSessionTransformer. Its
    /// BelongsToLayer compares against those strings and returns false for any other key.
    /// </summary>
    public static IServiceCollection AddBackgroundRemoverServices(this IServiceCollection services)
    {
        // The repository is added before the services that use it: BackgroundRemoverResultService
        // takes it in its constructor, and BackgroundRemoverSessionTransformer takes that service
        // in turn.
        services.TryAddSingletonService<BackgroundRemoverResultRepository>();
        services.TryAddSingletonService<BackgroundRemoverResultService>();
        services.TryAddSingletonService<BackgroundRemoverResultCloudSyncService>();

        // Session transformer registration.
        services.AddSessionMediaTransformer<BackgroundRemoverSessionTransformer>();

        // İki ayrı katman tipi — Background Removal ve Green Screen
        services.AddLayerType(new LayerTypeInfo
        {
            Key = "BgRemoval",
            DisplayName = "AI BG Removal",
            Order = 50,
            GradientStart = "#a8edea",
            GradientEnd = "#fed6e3",
            OutlineColor = "#80D0D0",
            IconSvg = "<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round'><circle cx='12' cy='12' r='10'/><path d='M2 12h20'/></svg>",
            TemplateTypes = new[] { "Photo" },
            UsesCapture = true,
            RequiresServer = true,
            RequiredFeature = "aifeatures",
            OutputLabelKey = "AIBgRemoval",
            OutputLabelResource = "Template",
        });

        // Compared with the BgRemoval layer, this one has a higher Order (60 against 50), no
        // RequiredFeature and no OutputLabelResource. Both layers accept only the "Photo" template
        // type and set UsesCapture and RequiresServer.
        services.AddLayerType(new LayerTypeInfo
        {
            Key = "GreenScreen",
            DisplayName = "Green Screen",
            Order = 60,
            GradientStart = "#56ab2f",
            GradientEnd = "#a8e063",
            OutlineColor = "#70C040",
            IconSvg = "<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round'><rect x='3' y='3' width='18' height='18' rx='2'/><circle cx='12' cy='12' r='4'/></svg>",
            TemplateTypes = new[] { "Photo" },
            UsesCapture = true,
            RequiresServer = true,
            OutputLabelKey = "GreenScreen",
        });

        // Gallery preview provider.
        services.AddLayerPreviewProvider<BackgroundRemoverLayerPreviewProvider>();

        return services;
    }
}
