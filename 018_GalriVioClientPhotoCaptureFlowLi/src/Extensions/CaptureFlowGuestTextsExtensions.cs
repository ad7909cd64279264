using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Extensions;

/// <summary>
/// Registers capture flow guest text definitions. Called from AddPhotoCaptureFlow.
/// </summary>
internal static class CaptureFlowGuestTextsExtensions
{
    internal static IServiceCollection AddCaptureFlowGuestTexts(this IServiceCollection services)
    {
        // Each group is its own singleton and is not deduplicated, so calling this twice registers
        // every group twice. In the welcome group, GIF and Boomerang are the only texts with
        // isMainText false. YourPhotoExperience is the only one not supported by the processor.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "welcome",
            LabelKey = "WelcomeScreen",
            DescriptionKey = "WelcomeScreenDesc",
            Order = 15,
            Texts =
            [
                GuestContentText.Of("TouchToStartText", "TouchToStart", "TouchToStart", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("WelcomePhotoText", "Photo", "Photo", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("WelcomeGifText", "GIF", "GIF", isMainText: false, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("WelcomeVideoText", "Video", "Video", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("WelcomeBoomerangText", "Boomerang", "Boomerang", isMainText: false, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("YourPhotoExperience", "YourPhotoExperience", "YourPhotoExperience", isMainText: true, needsLocalization: true, isSupportedByProcessor: false),
            ]
        });

        // Every text in the capture group is both a main text and processor-supported.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "capture",
            LabelKey = "CaptureScreen",
            DescriptionKey = "CaptureScreenDesc",
            Order = 25,
            Texts =
            [
                GuestContentText.Of("ProcessingPhotoText", "ProcessingPhoto", "ProcessingPhoto", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ProcessingVideoText", "ProcessingVideo", "ProcessingVideo", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ProcessingSubtitleText", "ProcessingSubtitle", "ProcessingSubtitle", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenShootAgain", "ShootAgain", "ShootAgain", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenContinue", "Continue", "Continue", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenStopRecording", "StopRecording", "StopRecording", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenRecordAgain", "RecordAgain", "RecordAgain", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenSelectTemplate", "SelectTemplate", "SelectTemplate", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenSelectFaceSwap", "SelectFaceSwap", "SelectFaceSwap", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenSelectAIEffect", "SelectAIEffect", "SelectAIEffect", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenSayCheese", "SayCheese", "SayCheese", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenLookAtCamera", "LookAtCamera", "LookAtCamera", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
                GuestContentText.Of("ShootingScreenWaitingForPhotographer", "WaitingForPhotographer", "WaitingForPhotographer", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
            ]
        });

        // This is the only entry whose second and third arguments differ. Its Order of 50 matches
        // the one used by AddGalleryScreenBackground.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "gallery",
            LabelKey = "GalleryPage",
            DescriptionKey = "GalleryPageDesc",
            Order = 50,
            Texts =
            [
                GuestContentText.Of("GalleryPageTitle", "GalleryTitle", "Gallery", isMainText: true, needsLocalization: true, isSupportedByProcessor: true),
            ]
        });

        return services;
    }
}
