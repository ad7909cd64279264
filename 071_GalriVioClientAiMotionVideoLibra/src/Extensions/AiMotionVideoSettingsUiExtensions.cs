using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Extensions;

public static class AiMotionVideoSettingsUiExtensions
{
    /// <summary>
    /// Registers the AI video assets tab with its view model and the layer-editor panel of the
    /// "AiVideo" layer type, then returns the same collection so calls can be chained.
    /// </summary>
    public static IServiceCollection AddAiMotionVideoSettingsUi(this IServiceCollection services)
    {
        // Transient, so each resolve gets a fresh view model, unlike the capture-flow singletons.
        services.AddTransient<AiVideoViewModel>();

        // The tab id is the one the view model tags its test jobs with.
        services.AddSingleton(new AiAssetsTabInfo
        {
            Id = AiVideoViewModel.AiAssetsTabId,
            LabelKey = "AIVideo",
            Order = 30,
            ComponentType = typeof(AiVideoTab)
        });

        // "AiVideo" is the layer type key AddAiMotionVideoServices registers.
        services.AddLayerEditorPanel(new LayerEditorPanelInfo
        {
            LayerType = "AiVideo",
            Placement = LayerEditorPanelPlacement.Properties,
            ComponentType = typeof(AiMotionVideoLayerPropertiesPanel)
        });

        return services;
    }
}
