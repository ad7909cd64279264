/*
 * Registers the payment services and connects the Stripe Connect OAuth callback. Every service
 * goes through TryAdd, so a registration the host made earlier wins and repeated calls add no
 * duplicates. The two static OAuth assignments at the end run on every call, at registration time
 * rather than when a service is first resolved.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.PaymentLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Services;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.PaymentLibrary.Core.Interfaces;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Extensions;

public static class PaymentServiceExtensions
{
    public static IServiceCollection AddPaymentServices(this IServiceCollection services)
    {
        services.TryAddSingleton<IPaymentService, PaymentService>();
        services.TryAddSingleton<IStripeTerminalService, StripeTerminalService>();
        services.TryAddSingleton<IPlatformPaymentApiClient, PlatformPaymentApiClient>();
        services.TryAddSingleton<SessionPaymentService>();
        // Forwards to the SessionPaymentService singleton, so both service types resolve to one
        // shared instance.
        services.TryAddSingleton<ISessionPaymentProvider>(sp =>
            sp.GetRequiredService<SessionPaymentService>());
        // Token/setting access always goes through per-call callbacks.
        services.TryAddSingleton<IStripeConnectOAuthService>(sp =>
        {
            // The settings service is captured once, but each callback reads or writes through it
            // at call time, so the OAuth service always sees current values.
            var settings = sp.GetRequiredService<GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService>();
            return new StripeConnectOAuthService(
                sp.GetRequiredService<IApiClientService>(),
                key => settings.GetValue<string>(key),
                (key, value) => settings.SaveSettingAsync(key, value),
                key => settings.RemoveSettingAsync(key),
                () => settings.ForceSaveAsync(),
                () => settings.IsEventSelected());
        });

        // OAuth callback'i "stripe-connect" path handler'ı olarak bağlanıyor.
        StripeConnectOAuthService.ReturnSchemeProvider = () => OAuthCallback.Scheme;
        OAuthCallback.RegisterPathHandler("stripe-connect", StripeConnectOAuthService.HandleOAuthCallback);

        return services;
    }
}
