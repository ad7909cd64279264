using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SmsServiceLibrary.Helpers;
using GalriVio.Client.SmsServiceLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.SmsServiceLibrary.UI.MAUI.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SmsServiceLibrary.UI.MAUI.Extensions;

/// <summary>
/// Registers the SMS sharing settings tab and its supporting services with
/// the host application's <see cref="IServiceCollection"/>.
/// </summary>
public static class SmsSharingUiExtensions
{
    /// <summary>
    /// Registers SMS sharing services and the settings tab.
    ///
    /// <list type="bullet">
    ///   <item>Initialises <see cref="CountryDialCodes"/> with the OS region code.</item>
    ///   <item>Registers <see cref="TwilioWebLoginView"/> as a transient.</item>
    ///   <item>Registers <see cref="SharingSettingsTabInfo"/> as a singleton.</item>
    /// </list>
    /// </summary>
    public static IServiceCollection AddSmsSharingUi(this IServiceCollection services)
    {
        // Initialise country dial codes from the current OS locale.
        CountryDialCodes.CaptureOsRegion();

        // Transient, so each resolution creates a new login view rather than sharing one instance.
        services.AddTransient<TwilioWebLoginView>();

        // One prebuilt instance is returned on every resolution, so these values are fixed once
        // this method runs.
        services.AddSingleton(new SharingSettingsTabInfo
        {
            Id            = "sms",
            LabelKey      = "SMSSharing",
            Order         = 30,
            ComponentType = typeof(SmsSharingTab),
        });

        // Returning the collection lets registration calls be chained.
        return services;
    }
}
