/*
 * Registers the settings-side pieces: a view model, an AI assets tab descriptor pointing at
 * VideoToAiVideoTab, and a properties panel for layers of type VideoToAiVideo through the shared
 * layer editor extension.
 */
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.ViewModels;


namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Extensions;

public static class VideoToAiVideoSettingsUiExtensions
{
    public static IServiceCollection AddVideoToAiVideoSettingsUi(this IServiceCollection services)
    {
        // This is transient, so each resolution yields a new view model, unlike the singleton
        // Blazor view model of the capture flow.
        services.AddTransient<VideoToAiVideoViewModel>();

        // Admin/AiAssets Blazor tab.
        services.AddSingleton(new AiAssetsTabInfo
        {
            Id = "videotoai",
            LabelKey = "VideoToAiVideoTab",
            DescriptionKey = "AiAssetsVideoToAiVideoTabDesc",
            Order = 40,
            ComponentType = typeof(VideoToAiVideoTab)
        });

        // LayerEditor editor panel.
        services.AddLayerEditorPanel(new LayerEditorPanelInfo
        {
            LayerType = "VideoToAiVideo",
            Placement = LayerEditorPanelPlacement.Properties,
            ComponentType = typeof(VideoToAiVideoLayerPropertiesPanel)
        });

        // Returns the same collection for chaining.
        return services;
    }
}
