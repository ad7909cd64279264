/*
 * Registers one settings-tab description for email sharing, which points at the SharingEmailTab
 * component, as a singleton in the dependency injection container.
 */
using GalriVio.Client.EmailServiceLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.EmailServiceLibrary.UI.MAUI.Extensions;

public static class EmailSharingUiExtensions
{
    public static IServiceCollection AddEmailSharingUi(this IServiceCollection services)
    {
        // This one pre-built instance is shared by every consumer that resolves this registration.
        services.AddSingleton(new SharingSettingsTabInfo
        {
            Id           = "email",
            LabelKey     = "EmailSharing",
            Order        = 20,
            ComponentType = typeof(SharingEmailTab)
        });

        // Returning the same collection lets callers chain further registrations.
        return services;
    }
}
