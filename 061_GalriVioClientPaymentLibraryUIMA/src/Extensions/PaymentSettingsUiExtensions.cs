/*
 * Registers the payment settings tab. The view model is transient, so each resolution gets a fresh
 * instance. A SessionSettingsTabInfo singleton ties the payments tab id, its label key and order
 * 50 to the SessionSettingsPaymentsTab component.
 */
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Extensions;

public static class PaymentSettingsUiExtensions
{
    public static IServiceCollection AddPaymentSettingsUi(this IServiceCollection services)
    {
        // Registered as Transient.
        services.AddTransient<SessionSettingsPaymentsViewModel>();

        // Session settings "payments" tab.
        services.AddSingleton(new SessionSettingsTabInfo
        {
            Id = "payments",
            LabelKey = "QRPaymentsTab",
            Order = 50,
            ComponentType = typeof(SessionSettingsPaymentsTab)
        });

        return services;
    }
}
