/*
 * Registers the guest-facing text groups for the welcome, capture and gallery screens as
 * `GuestTextGroupInfo` singletons in the service collection. Each group has an `Id`, label and
 * description keys, an `Order` value (15, 25, 50) and a list of `GuestContentText` entries built
 * by `GuestContentText.Of` with three flags. Registering several singletons of one service type
 * means resolving `IEnumerable<GuestTextGroupInfo>` yields all three, while a single `GetService`
 * yields only the last one added, the gallery group.
 */
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Extensions;

/// <summary>
/// Registers capture flow guest text definitions. Called from AddPhotoCaptureFlow.
/// </summary>
internal static class CaptureFlowGuestTextsExtensions
{
    /// <summary>
    /// Every group object is built here at registration time, so each resolver gets that same
    /// instance rather than a new one. Across all three groups, every text passes `seedWhenMissing:
    /// true`. In all but one entry, the second and third arguments to `Of` are identical strings.
    /// </summary>
    internal static IServiceCollection AddCaptureFlowGuestTexts(this IServiceCollection services)
    {
        // Each group is its own singleton and is not deduplicated, so calling this twice registers
        // every group twice. In the welcome group, GIF and Boomerang are the only texts with
        // translatable false. YourPhotoExperience is the only one not editable.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "welcome",
            LabelKey = "WelcomeScreen",
            DescriptionKey = "WelcomeScreenDesc",
            Order = 15,
            Texts =
            [
                GuestContentText.Of("TouchToStartText", "TouchToStart", "TouchToStart", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("WelcomePhotoText", "Photo", "Photo", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("WelcomeGifText", "GIF", "GIF", translatable: false, seedWhenMissing: true, editable: true),
                GuestContentText.Of("WelcomeVideoText", "Video", "Video", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("WelcomeBoomerangText", "Boomerang", "Boomerang", translatable: false, seedWhenMissing: true, editable: true),
                GuestContentText.Of("YourPhotoExperience", "YourPhotoExperience", "YourPhotoExperience", translatable: true, seedWhenMissing: true, editable: false),
            ]
        });

        // Every text in the capture group is both translatable and editable.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "capture",
            LabelKey = "CaptureScreen",
            DescriptionKey = "CaptureScreenDesc",
            Order = 25,
            Texts =
            [
                GuestContentText.Of("ProcessingPhotoText", "ProcessingPhoto", "ProcessingPhoto", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ProcessingVideoText", "ProcessingVideo", "ProcessingVideo", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ProcessingSubtitleText", "ProcessingSubtitle", "ProcessingSubtitle", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenShootAgain", "ShootAgain", "ShootAgain", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenContinue", "Continue", "Continue", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenStopRecording", "StopRecording", "StopRecording", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenRecordAgain", "RecordAgain", "RecordAgain", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenSelectTemplate", "SelectTemplate", "SelectTemplate", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenSelectFaceSwap", "SelectFaceSwap", "SelectFaceSwap", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenSelectAIEffect", "SelectAIEffect", "SelectAIEffect", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenSayCheese", "SayCheese", "SayCheese", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenLookAtCamera", "LookAtCamera", "LookAtCamera", translatable: true, seedWhenMissing: true, editable: true),
                GuestContentText.Of("ShootingScreenWaitingForPhotographer", "WaitingForPhotographer", "WaitingForPhotographer", translatable: true, seedWhenMissing: true, editable: true),
            ]
        });

        // The gallery group holds a single text, and it is the only entry in all three groups
        // whose third argument ("Gallery") differs from its second ("GalleryTitle").
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "gallery",
            LabelKey = "GalleryPage",
            DescriptionKey = "GalleryPageDesc",
            Order = 50,
            Texts =
            [
                GuestContentText.Of("GalleryPageTitle", "GalleryTitle", "Gallery", translatable: true, seedWhenMissing: true, editable: true),
            ]
        });

        // The same collection is returned so calls can be chained; `AddPhotoCaptureFlow` calls
        // this without using the result.
        return services;
    }
}
