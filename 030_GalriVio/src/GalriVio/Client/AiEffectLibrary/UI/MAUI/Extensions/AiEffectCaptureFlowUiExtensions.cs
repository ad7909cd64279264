/*
 * Registers the AI effect screen's services in the container: a background setting entry for the
 * screen, a single shared view model, a capture-flow step that shows AIEffectPage, and a group of
 * guest-editable texts. The method only adds registrations and returns the same collection, so
 * calls can be chained.
 */
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Extensions;

public static class AiEffectCaptureFlowUiExtensions
{
    public static IServiceCollection AddAiEffectCaptureFlowUi(
        this IServiceCollection services)
    {
        services.AddSingleton(new ScreenBackgroundInfo
        {
            SettingKey = "AIEffectScreenBackground",
            TitleKey = "AIEffectScreen",
            DescriptionKey = "AIEffectScreenBgDesc",
            Order = 10
        });
        services.AddSingleton<AIEffectBlazorViewModel>();
        // Built through a factory so the lambda keeps the provider; IsNeeded resolves the session
        // selection on every check, and when none is registered the step counts as not needed.
        services.AddSingleton(sp => new CaptureFlowStepInfo
        {
            Id = "aieffect",
            Order = 65,
            IsNeeded = () => sp.GetService<AiEffectSessionSelection>()?.IsSelectionNeeded ?? false,
            ComponentType = typeof(AIEffectPage),
            RefreshOnReentry = true
        });
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "aieffect",
            LabelKey = "AIEffectPage",
            DescriptionKey = "AIEffectPageDesc",
            Order = 60,
            Texts =
            [
                GuestContentText.Of("AIEffectPageTitle", "AIEffectTitle", "SelectAIEffect", true, true, true),
                GuestContentText.Of("AIEffectOriginalCardText", "AIEffectOriginalCard", "AIEffectOriginal", true, true, true)
            ]
        });

        return services;
    }
}
