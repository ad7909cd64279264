/*
 * Registers the word-portrait layer preview provider and two layer editor panels on a service
 * collection. Both panels use the "WordPortrait" layer type. The properties panel goes in the
 * Properties slot and the preview panel in the Preview slot.
 */
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.WordPortraitLibrary.UI.MAUI.Services;
using GalriVio.Client.WordPortraitLibrary.UI.MAUI.Blazor.Components;

namespace GalriVio.Client.WordPortraitLibrary.UI.MAUI.Extensions;

public static class WordPortraitSettingsUiExtensions
{
    public static IServiceCollection AddWordPortraitSettingsUi(this IServiceCollection services)
    {
        services.AddLayerPreviewProvider<WordPortraitLayerPreviewProvider>();

        services.AddLayerEditorPanel(new LayerEditorPanelInfo
        {
            LayerType = "WordPortrait",
            Placement = LayerEditorPanelPlacement.Properties,
            ComponentType = typeof(WordPortraitPropertiesPanel),
        });

        // This entry shares the layer type of the properties panel above and differs from it only
        // by placement.
        services.AddLayerEditorPanel(new LayerEditorPanelInfo
        {
            LayerType = "WordPortrait",
            Placement = LayerEditorPanelPlacement.Preview,
            ComponentType = typeof(WordPortraitPreviewPanel),
        });

        // Returning the same collection lets calls be chained.
        return services;
    }
}
