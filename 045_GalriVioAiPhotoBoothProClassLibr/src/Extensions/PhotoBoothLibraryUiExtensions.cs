using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations of the booth's screens: the guest capture flow, event setup, event settings,
/// the event wizard and the shell texts.
/// </summary>
public static class PhotoBoothLibraryUiExtensions
{
    public static IServiceCollection AddPhotoBoothLibraryUI(this IServiceCollection services)
    {
        services.AddPhotoBoothCaptureFlow();
        services.AddPhotoBoothEventSetupUi();
        services.AddPhotoBoothShellTexts();
        services.AddPhotoBoothEventSettingsUi();
        services.AddPhotoBoothEventWizard();
        return services;
    }
}
