namespace GalriVio.Client.InAppLibrary.UI.MAUI.Extensions;

using Blazor.Services;
using GalriVio.Client.InAppLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Hosting;
using GalriVio.Client.SettingsLibrary.Models;

public static class InAppServiceExtensions
{
    public static IServiceCollection AddInAppServices(this IServiceCollection services)
    {
        // These plain AddSingleton calls, like the general text group below, add a new
        // registration on every call. The TryAdd calls do not.
        services.AddSingleton<InAppL10n>();
        AddKioskFullScreen(services);
        // Guest screen zoom (%) — default 100, stored as the GuestScreenZoomPercent device setting.
        services.TryAddSingleton<GuestScreenZoom>();
        // TryAddEnumerable keeps a single initializer even if this method runs twice.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IMauiInitializeService, GuestScreenZoomInitializer>());
        // The marker is added only when no registration of its type exists yet.
        if (!services.Any(d => d.ServiceType == typeof(GuestScreenZoomRegistration)))
            services.AddSingleton(new GuestScreenZoomRegistration());
        // Screen media service, shared as a singleton.
        services.TryAddSingleton<ScreenMedia>();

        // Survey form reader, shared as a singleton.
        services.TryAddSingleton<SurveyFormReader>();

        // Guest-facing text content groups — registered here so every consuming app gets them.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "general",
            LabelKey = "GeneralTexts",
            DescriptionKey = "GeneralTextsDesc",
            Order = 10,
            Texts =
            [
                GuestContentText.Of("GeneralGoBack", "GoBackButton", "GoBack"),
                GuestContentText.Of("GeneralCancel", "Cancel", "Cancel"),
                GuestContentText.Of("GeneralAccept", "Accept", "Accept"),
                GuestContentText.Of("GeneralDeny", "Deny", "Deny"),
                GuestContentText.Of("GeneralSkip", "Skip", "Skip"),
                GuestContentText.Of("GeneralSubmit", "Submit", "Submit"),
                GuestContentText.Of("GeneralGallery", "Gallery", "Gallery"),
            ],
        });

        return services;
    }

    private static void AddKioskFullScreen(IServiceCollection services)
    {
        // Full-screen kiosk mode
        // Register via TryAdd so registrations made earlier by the host app take priority.
        services.TryAddSingleton<IFullScreenService, WindowsFullScreenService>();
    }
}
