/*
 * Registers the face swap screens with the capture flow: a background-setting entry, two singleton
 * view models, a gallery-selection step, a face swap step and a guest text group holding two page
 * titles. Each item is added as a singleton, and the same collection is returned so calls can be
 * chained.
 */
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Extensions;

public static class FaceSwapCaptureFlowUiExtensions {
	public static IServiceCollection AddFaceSwapCaptureFlowUi(this IServiceCollection services) {
		services.AddSingleton(new ScreenBackgroundInfo {
			SettingKey = "FaceSwapScreenBackground",
			TitleKey = "FaceSwap",
			DescriptionKey = "FaceSwapBgDesc",
			Order = 40
		});

		services.AddSingleton<FaceSwapGalleriesBlazorViewModel>();
		services.AddSingleton<FaceSwapBlazorViewModel>();

		// IsNeeded resolves FaceSwapSessionSelection on each call rather than at registration, so
		// it reads the current session state; if that service is not registered, GetService yields
		// null and the step counts as not needed.
		services.AddSingleton(static sp => new CaptureFlowStepInfo {
			Id = "faceswapgalleries",
			Order = 75,
			ComponentType = typeof(FaceSwapPageGalleries),
			RefreshOnReentry = true,
			IsNeeded = () => sp.GetService<FaceSwapSessionSelection>()?.IsGallerySelectionNeeded ?? false
		});

		// Same gating as the gallery step but keyed on target selection; its Order 80 is above the
		// gallery step's 75.
		services.AddSingleton(static sp => new CaptureFlowStepInfo {
			Id = "faceswap",
			Order = 80,
			ComponentType = typeof(FaceSwapPage),
			RefreshOnReentry = true,
			IsNeeded = () => sp.GetService<FaceSwapSessionSelection>()?.IsTargetSelectionNeeded ?? false
		});

		services.AddSingleton(new GuestTextGroupInfo {
			Id = "faceswap",
			LabelKey = "FaceSwapPage",
			DescriptionKey = "FaceSwapPageDesc",
			Order = 55,
			Texts = [
				GuestContentText
					.Of("FaceSwapPageTitle", "FaceSwapTitle", "SelectPhoto", true, true, true),
				GuestContentText
					.Of("FaceSwapGalleriesPageTitle", "FaceSwapGalleryTitle", "SelectFaceSwapGallery", true, true, true),
			]	
		});

		return services;
	}
}
