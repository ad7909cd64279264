/*
 * Registers the face swap settings UI: a view model, a tab among the AI asset tabs, and two layer
 * editor panels for the "FaceSwap" layer type. The collection is returned for chaining.
 */
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Extensions;

public static class FaceSwapSettingsUiExtensions
{
	public static IServiceCollection AddFaceSwapSettingsUi(this IServiceCollection services)
	{
		// Transient rather than singleton, so each resolution gets a fresh view model and no state
		// carries over between tab instances.
		services.AddTransient<AiFaceSwapViewModel>();

		services.AddSingleton(new AiAssetsTabInfo
		{
			Id = "faceswap",
			LabelKey = "AIFaceSwap",
			DescriptionKey = "AiAssetsFaceSwapTabDesc",
			Order = 20,
			ComponentType = typeof(AiFaceSwapTab)
		});

		// Both panels serve the "FaceSwap" layer type and differ only by placement: one over each
		// gallery card, one in the layer properties.
		services.AddLayerEditorPanel(new LayerEditorPanelInfo
		{
			LayerType = "FaceSwap",
			Placement = LayerEditorPanelPlacement.GalleryCardOverlay,
			ComponentType = typeof(FaceSwapTargetFaceBoxes)
		});

		services.AddLayerEditorPanel(new LayerEditorPanelInfo
		{
			LayerType = "FaceSwap",
			Placement = LayerEditorPanelPlacement.Properties,
			ComponentType = typeof(FaceSwapLayerPropertiesPanel)
		});

		return services;
	}
}
