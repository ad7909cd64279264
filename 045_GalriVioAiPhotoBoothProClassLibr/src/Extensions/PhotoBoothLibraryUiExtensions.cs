/*
 * Gathers the registrations of the booth's screens and its feature libraries into one call: each
 * library's own Add extension runs on the same collection in a fixed order, and the collection is
 * returned for chaining. The booth's own capture flow, event setup, shell texts, event settings,
 * run modes and wizard come first. In-app, remote control, session tabs and capture and template
 * settings follow. AI effect, AI motion video, face swap and video-to-AI-video each add their
 * services, settings UI and capture-flow UI. Background removal and email and SMS sharing come
 * last.
 */
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AiMotionVideoLibrary.Extensions;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Extensions;
using GalriVio.Client.BackgroundRemoverLibrary.Extensions;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Extensions;
using GalriVio.Client.EmailServiceLibrary.UI.MAUI.Extensions;
using GalriVio.Client.FaceSwapLibrary.Extensions;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Extensions;
using GalriVio.Client.InAppLibrary.UI.MAUI.Extensions;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SmsServiceLibrary.UI.MAUI.Extensions;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Extensions;
using GalriVio.Client.VideoToAiVideoLibrary.Extensions;
using GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations of the booth's screens: the guest capture flow, event setup, event settings,
/// the event wizard and the shell texts, and the screens, settings tabs and services of the
/// features the booth offers.
/// </summary>
public static class PhotoBoothLibraryUiExtensions
{
    public static IServiceCollection AddPhotoBoothLibraryUI(this IServiceCollection services)
    {
        services.AddPhotoBoothCaptureFlow();
        services.AddPhotoBoothEventSetupUi();
        services.AddPhotoBoothShellTexts();
        services.AddPhotoBoothEventSettingsUi();
        // AddPhotoBoothRunModes adds the KioskPage singleton and the Photo Booth and Sharing
        // Screen run modes. Each run mode checks the licence before it navigates to the main
        // application.
        services.AddPhotoBoothRunModes();
        services.AddPhotoBoothEventWizard();
        services.AddInAppServices();
        services.AddRemoteControlUi();
        services.AddBuiltInSessionTabs();
        services.AddCaptureSettingsUi();
        services.AddTemplateSettingsUi();
        services.AddTemplateCaptureFlowUi();
        services.AddAiEffectSettingsUi();
        services.AddAiEffectCaptureFlowUi();
        services.AddAiMotionVideoServices();
        services.AddAiMotionVideoSettingsUi();
        services.AddAiMotionVideoCaptureFlowUi();
        services.AddFaceSwapServices();
        services.AddFaceSwapSettingsUi();
        services.AddFaceSwapCaptureFlowUi();
        services.AddVideoToAiVideoServices();
        services.AddVideoToAiVideoSettingsUi();
        services.AddVideoToAiVideoCaptureFlowUi();
        services.AddBackgroundRemoverServices();
        services.AddEmailSharingUi();
        services.AddSmsSharingUi();
        return services;
    }
}
