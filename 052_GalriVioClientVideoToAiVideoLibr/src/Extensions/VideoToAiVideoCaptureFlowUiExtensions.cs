/*
 * Adds the video-to-AI-video descriptors and view model to a dependency injection container, so
 * other parts can discover them as registered services. It registers a screen background setting,
 * a capture flow step and a guest text group, and each one has its own order value.
 */
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.ViewModels;


namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Extensions;

public static class VideoToAiVideoCaptureFlowUiExtensions
{
    /// <summary>
    /// The step descriptor is built by a factory so that its IsNeeded check can keep the service
    /// provider. Each call looks up VideoToAiVideoSessionSelection at that moment and yields false
    /// when that service isn't registered.
    /// </summary>
    public static IServiceCollection AddVideoToAiVideoCaptureFlowUi(this IServiceCollection services)
    {
        // This descriptor is created once at registration, unlike the step below, because it needs
        // nothing from the container.
        services.AddSingleton(new ScreenBackgroundInfo
        {
            SettingKey = "VideoToAiVideoScreenBackground",
            TitleKey = "VideoToAiVideoScreen",
            DescriptionKey = "VideoToAiVideoScreenBgDesc",
            Order = 30
        });

        // Blazor specific ViewModel — needs DI.
        services.AddSingleton<VideoToAiVideoBlazorViewModel>();

        // VideoToAiVideo capture flow step.
        services.AddSingleton(sp => new CaptureFlowStepInfo
        {
            Id               = "videotoaivideo",
            Order            = 88,
            ComponentType    = typeof(GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.Pages.VideoToAiVideoPage),
            RefreshOnReentry = true,
            IsNeeded = () =>
                sp.GetService<VideoToAiVideoSessionSelection>()?.IsSelectionNeeded ?? false,
        });

        // Guest text descriptor for VideoToAiVideo tab.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "videotoaivideo",
            LabelKey = "VideoToAiVideoTab",
            DescriptionKey = "VideoToAiVideoPageDesc",
            Order = 70,
            Texts =
            [
                GuestContentText.Of(
                    "VideoToAiVideoPageTitle",
                    "AIVideoTitle",
                    "SelectAIVideoEffect",
                    true,
                    true,
                    true)
            ]
        });

        // Returns the same collection so that calls can be chained.
        return services;
    }
}
