namespace GalriVio.Client.InAppLibrary.UI.MAUI.Extensions;

using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Opt-in marker for the shared offline badge text (<see cref="NoInternetBadgeRegistration"/>).
/// Call from consuming app <c>MauiProgram</c> after <see cref="InAppServiceExtensions.AddInAppServices"/>.
/// </summary>
public static class NoInternetBadgeExtensions
{
    /// <summary>
    /// The marker check makes a second call return before the text group is added again. It must
    /// stay ahead of both registrations.
    /// </summary>
    public static IServiceCollection AddNoInternetBadge(this IServiceCollection services)
    {
        // Idempotent — registering twice has no effect.
        if (services.Any(d => d.ServiceType == typeof(NoInternetBadgeRegistration)))
            return services;
        services.AddSingleton(new NoInternetBadgeRegistration());

        // "Offline" status-pill group is registered here — only apps that opt into NoInternetBadge get it.
        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "nointernet",
            LabelKey = "NoInternetBadge",
            DescriptionKey = "NoInternetBadgeTextsDesc",
            Order = 12,
            Texts = [GuestContentText.Of("NoInternetBadgeText", "NoInternetBadgeText", "NoInternet")],
        });
        return services;
    }
}
