/*
 * Registers the AI effect settings UI with dependency injection: the effects view model, the
 * content rejection service and its startup notifier, an "effects" tab for the AI assets settings,
 * and a properties panel for "Effect" layers in the layer editor. It returns the same collection
 * so calls can be chained.
 */
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using AiEffectLayerPropertiesPanel = GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components.AiEffectLayerPropertiesPanel;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Extensions;

public static class AiEffectSettingsUiExtensions
{
	public static IServiceCollection AddAiEffectSettingsUi(this IServiceCollection services)
	{
		services.AddTransient<AiEffectsViewModel>();
		// The TryAdd forms skip registration when a matching one already exists, so a second call
		// adds no extra rejection service or notifier. The other registrations are added again on
		// each call.
		services.TryAddSingleton<AiEffectContentRejectionService>();
		services.TryAddEnumerable(ServiceDescriptor.Singleton<Microsoft.Maui.Hosting.IMauiInitializeService, AiEffectContentRejectionNotifier>());
		services.AddSingleton(new AiAssetsTabInfo
		{
			Id = "effects",
			LabelKey = "AIEffects",
			DescriptionKey = "AiAssetsEffectsTabDesc",
			Order = 10,
			ComponentType = typeof(AiEffectsTab)
		});
		services.AddLayerEditorPanel(new LayerEditorPanelInfo
		{
			LayerType = "Effect",
			Placement = LayerEditorPanelPlacement.Properties,
			ComponentType = typeof(AiEffectLayerPropertiesPanel)
		});
		return services;
	}
}
