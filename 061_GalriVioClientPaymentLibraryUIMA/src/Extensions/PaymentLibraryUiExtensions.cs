using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Extensions;

/// <summary>
/// DI registrations the app host calls for the payment UI library: its session settings tab and
/// its capture-flow steps (which bring in the payment services).
/// </summary>
public static class PaymentLibraryUiExtensions
{
    public static IServiceCollection AddPaymentLibraryUI(this IServiceCollection services)
    {
        services.AddPaymentSettingsUi();
        services.AddPaymentCaptureFlowUi();
        return services;
    }
}
