using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages.ScreenSettings;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.Sharing;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations the app host calls for the sharing UI library: the view models its pages and
/// settings tabs inject, the event gallery and the sharing screen's guest texts.
/// </summary>
public static class SharingLibraryUiExtensions
{
    public static IServiceCollection AddSharingLibraryUI(this IServiceCollection services)
    {
        // SharingPage and DrawingPage inject it within the same web view, so both see one instance.
        services.AddScoped<SharingPageBlazorViewModel>();
        services.AddTransient<SharingActivationViewModel>();
        services.AddTransient<SharingSettingsViewModel>();
        services.AddTransient<ScreenSettingsSharingDesignViewModel>();
        // The sharing screen's tab of the screen design page, after the capture tab (30).
        services.AddSingleton(new ScreenSettingsTabInfo { Id = "sharing", LabelKey = "SharingDesignTab", Order = 40, ComponentType = typeof(ScreenSettingsSharingTab) });
        services.AddEventGallery();
        services.AddSharingGuestTexts();
        return services;
    }
}
