using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Extensions;

public static class AiMotionVideoCaptureFlowUiExtensions
{
    /// <summary>
    /// Registers the AI video selection screen: its background picker, view model, capture-flow
    /// step and guest texts, then returns the same collection so calls can be chained.
    /// </summary>
    public static IServiceCollection AddAiMotionVideoCaptureFlowUi(this IServiceCollection services)
    {
        // The key AIVideoEffectPage binds its background to.
        services.AddSingleton(new ScreenBackgroundInfo
        {
            SettingKey = "AIVideoEffectScreenBackground",
            TitleKey = "AIVideo",
            Order = 20
        });

        // Singleton, so one view model instance serves every visit to the step.
        services.AddSingleton<AIVideoBlazorViewModel>();

        // IsNeeded resolves AiMotionVideoSessionSelection on every check; if that service is not
        // registered, the step reports it is not needed. The id is the page's remote screen key.
        services.AddSingleton(sp => new CaptureFlowStepInfo
        {
            Id = "aivideoeffect",
            Order = 85,
            IsNeeded = () => sp.GetService<AiMotionVideoSessionSelection>()?.IsSelectionNeeded ?? false,
            ComponentType = typeof(AIVideoEffectPage),
            RefreshOnReentry = true
        });

        // The page title setting the view model reads, defaulting to the guest content text it
        // falls back to.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "aivideoeffect",
            LabelKey = "AIVideo",
            Order = 65,
            Texts =
            [
                GuestContentText.Of("AIVideoPageTitle", "Title", "SelectAIVideoEffect", true, true, true)
            ]
        });

        return services;
    }
}
