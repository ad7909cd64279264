/*
 * Registers the camera tab of the event settings screen, together with its view model, the
 * capture-mode section component and a preview camera that replaces the capture-only one. The tab
 * descriptor carries a readiness probe that asks the capture service, at the moment it runs,
 * whether a camera is selected.
 */
using GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Extensions;

public static class CaptureSettingsUiExtensions
{
    /// <summary>
    /// Registers the event-settings "Camera" tab. Register AFTER
    /// <c>GalriVio.Client.CaptureLibrary.Extensions.AddCaptureLibrary()</c> so these overrides win
    /// (last registration wins resolution in the DI container).
    /// </summary>
    public static IServiceCollection AddCaptureSettingsUi(this IServiceCollection services)
    {
        services.AddTransient<EventSettingsCameraViewModel>();
        services.AddSingleton(new CaptureModesSectionInfo { ComponentType = typeof(CaptureModeSelector) });

        // Replace capture-only preview with the real camera + transform pipeline
        services.AddSingleton<IScreenPreviewCamera, ScreenPreviewCamera>();

        // The factory captures the provider, so the probe resolves the capture service each time
        // it runs rather than once at registration.
        services.AddSingleton<EventSettingsTabInfo>(sp => new()
        {
            Id = "camera",
            LabelKey = "CameraTab",
            Order = 10,
            ComponentType = typeof(EventSettingsCamera),
            ShowInGuidedSetup = true,
            GuidedTitleKey = "GuidedStepCameraTitle",
            GuidedDescKey = "GuidedStepCameraDesc",
            ReadinessProbe = () =>
            {
                // GetService yields null when the service is unregistered, so the probe reports
                // (false, null) instead of throwing; a selected camera without an id gives (true,
                // null).
                var cam = sp.GetService<GalriVio.Client.CaptureLibrary.Interfaces.ICaptureService>()?.SelectedCamera;
                return (cam is not null, cam?.Id?.Name);
            }
        });

        return services;
    }
}
