/*
 * Wires the photo capture flow into dependency injection: its policy and navigator, which also
 * serve as the sharing policy and navigator, guest text groups, session, gallery and payment
 * adapters, page and settings view models, design tabs, and the lead capture and remote control
 * services. Most registrations use TryAdd, so anything the host registered earlier under the same
 * service type is kept. The guest text groups and the three settings tabs use plain
 * `AddSingleton`, so calling `AddPhotoCaptureFlow` twice duplicates only those. The remaining
 * static methods let the host add capture flow steps and screen backgrounds of its own.
 */
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.LeadCaptureBadgeLibrary.Extensions;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.Extensions;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SharingLibrary.UI.MAUI.Extensions;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages.ScreenSettings;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Extensions;

public static class PhotoCaptureFlowServiceExtensions
{
    public static IServiceCollection AddPhotoCaptureFlow(this IServiceCollection services)
    {
        // The forwarding factories below resolve these interfaces, so one policy instance and one
        // navigator instance each serve two interfaces. If the host replaced `ICaptureFlowPolicy`
        // beforehand, `ISharingPolicy` forwards to that replacement. If the host registered
        // `ISharingPolicy` itself beforehand, the forwarding line is skipped.
        services.TryAddSingleton<ICaptureFlowPolicy, DefaultCaptureFlowPolicy>();
        services.TryAddSingleton<ICaptureFlowNavigator, CaptureFlowNavigator>();
        services.TryAddSingleton<ISharingPolicy>(sp => sp.GetRequiredService<ICaptureFlowPolicy>());
        services.TryAddSingleton<ISharingNavigator>(sp => sp.GetRequiredService<ICaptureFlowNavigator>());

        // `AddCaptureFlowGuestTexts` adds its groups with plain `AddSingleton`, so they are added
        // again on every call even where the surrounding TryAdd lines do nothing.
        services.AddCaptureFlowGuestTexts();
        services.TryAddSingleton<ITemplateFlowHost, TemplateFlowHost>();
        services.TryAddSingleton<ISharingSession, SessionManagerSharingSession>();
        services.TryAddSingleton<ISharingGallery, SessionManagerSharingGallery>();

        services.AddEventGallery();
        // `SessionManagerService` is not registered by this method; it must already be registered
        // when `IPaymentSession` is first resolved, or `GetRequiredService` throws.
        services.TryAddSingleton<IPaymentSession>(sp => sp.GetRequiredService<SessionManagerService>());
        services.TryAddSingleton<ITemplatePriceCurrency, PaymentPriceCurrency>();
        services.TryAddSingleton<SharingDataInfoService>();
        services.TryAddSingleton<SessionStartLauncher>();
        // One instance per page or settings tab; each disposes its own (the welcome one holds nothing).
        services.TryAddTransient<ShootingPageBlazorViewModel>();
        services.TryAddTransient<DisclaimerPageBlazorViewModel>();
        services.TryAddTransient<PhotoLeadFormPageBlazorViewModel>();
        services.TryAddTransient<InteractivePromptFormBlazorViewModel>();
        services.TryAddTransient<ScreenSettingsWelcomeViewModel>();
        services.TryAddTransient<ScreenSettingsVoicesViewModel>();
        services.TryAddTransient<ScreenSettingsAnimationsViewModel>();
        // Screen design tabs of the capture flow, between the settings library's main (10), capture
        // (30), sharing (40) and pause (50) tabs; plain AddSingleton, so a second call duplicates them.
        services.AddSingleton(new ScreenSettingsTabInfo { Id = "welcome", LabelKey = "WelcomeTab", Order = 20, ComponentType = typeof(ScreenSettingsWelcomeTab) });
        services.AddSingleton(new ScreenSettingsTabInfo { Id = "voices", LabelKey = "VoicesTab", Order = 60, ComponentType = typeof(ScreenSettingsVoicesTab) });
        services.AddSingleton(new ScreenSettingsTabInfo { Id = "animations", LabelKey = "AnimationsTab", Order = 70, ComponentType = typeof(ScreenSettingsAnimationsTab) });
        services.TryAddTransient<WelcomeScreenViewModel>();
        // The welcome and glambot screens share it and never dispose it; the web view's scope does.
        services.TryAddScoped<BoothChromeViewModel>();

        services.AddLeadCaptureBadgeServices();
        services.AddRemoteControlServices();
        services.TryAddSingleton<RemoteGuestMediaService>();
        services.TryAddSingleton<RemoteSessionInfo>();
        // This forwards to the concrete `RemoteSessionInfo` singleton registered just above, so
        // code asking for either type shares one instance.
        services.TryAddSingleton<IRemoteSessionInfo>(sp => sp.GetRequiredService<RemoteSessionInfo>());
        // `TryAddEnumerable` keeps other `IRemoteThemeProvider` implementations alongside this one
        // and skips only if `RemoteThemeProvider` itself is already registered for that interface.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IRemoteThemeProvider, RemoteThemeProvider>());

        // GuestText groups are registered in AddCaptureFlowGuestTexts() above.
        return services;
    }

    /// <summary>
    /// Each call appends another step, and nothing removes duplicates, so adding the same step
    /// twice lists it twice.
    /// </summary>
    public static IServiceCollection AddCaptureFlowStep(this IServiceCollection services, CaptureFlowStepInfo step) =>
        services.AddSingleton(step);

    /// <summary>
    /// Neither background helper is called by `AddPhotoCaptureFlow`; the host opts in by calling
    /// them. The `Order` values are 50 for the gallery and 80 for lead capture.
    /// </summary>
    public static IServiceCollection AddGalleryScreenBackground(this IServiceCollection services) =>
        services.AddSingleton(new ScreenBackgroundInfo { SettingKey = "GalleryScreenBackground", TitleKey = "Gallery", DescriptionKey = "GalleryBgDesc", Order = 50 });

    public static IServiceCollection AddPhotoLeadFormScreenBackground(this IServiceCollection services) =>
        services.AddSingleton(new ScreenBackgroundInfo { SettingKey = "PhotoLeadFormScreenBackground", TitleKey = "LeadCapture", DescriptionKey = "LeadCaptureBgDesc", Order = 80 });

    /// <summary>
    /// The factory runs once, on first resolution, and its result is registered under
    /// `CaptureFlowStepInfo` alongside steps added by the other overload.
    /// </summary>
    public static IServiceCollection AddCaptureFlowStep(this IServiceCollection services, Func<IServiceProvider, CaptureFlowStepInfo> factory) =>
        services.AddSingleton(factory);
}
