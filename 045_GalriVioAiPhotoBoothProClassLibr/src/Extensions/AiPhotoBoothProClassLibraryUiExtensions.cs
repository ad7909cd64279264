/*
 * Registers this library's own services with the dependency-injection container, nearly all as
 * app-wide singletons, and hands secure navigation to the auth library's AddSecureNavigation with
 * SecureNavigationService; the same collection is returned so the host can chain further
 * registrations.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Repositories;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Extensions;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations of the booth library's own services, one instance each for the app.
/// </summary>
public static class AiPhotoBoothProClassLibraryUiExtensions
{
    public static IServiceCollection AddAiPhotoBoothProClassLibraryUI(this IServiceCollection services)
    {
        // The container creates one PhotoBoothSettings on first request and shares that instance
        // with every consumer.
        services.AddSingleton<PhotoBoothSettings>();
        services.AddSecureNavigation<SecureNavigationService>();
        services.AddSingleton<AppNavigationManager>();
        services.AddSingleton<GoProDiagnosticDialogService>();
        // Consumers resolve this through IGuestContentTexts, and each of them gets the single
        // PhotoBoothGuestContentTexts instance.
        services.AddSingleton<IGuestContentTexts, PhotoBoothGuestContentTexts>();
        services.AddSingleton<ScreenAwakeService>();
        services.AddSingleton<IKioskAutoStartService, KioskAutoStartService>();
        services.AddSingleton<IRenderTelemetryReporter, RenderTelemetryListener>();
        services.AddSingleton<PrintTelemetryListener>();
        services.AddSingleton<DeviceHardwareTelemetry>();
        services.AddSingleton<AdvancedTemplateRepository>();
        return services;
    }
}
