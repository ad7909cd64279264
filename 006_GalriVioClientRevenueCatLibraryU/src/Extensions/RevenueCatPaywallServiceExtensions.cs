/*
 * Registers the paywall service for dependency injection and hooks it into MAUI app startup, where
 * UseRevenueCatPaywall calls AddRevenueCatPaywall on the builder's services.
 */
using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Hosting;

namespace GalriVio.Client.RevenueCatLibrary.UI.MAUI.Extensions
{
    public static class RevenueCatPaywallServiceExtensions
    {
        public static IServiceCollection AddRevenueCatPaywall(this IServiceCollection services)
        {
            // TryAddSingleton keeps any IRevenueCatPaywall registration made earlier, so a second
            // call, or a call after a custom registration, adds nothing.
            services.TryAddSingleton<
                Interfaces.IRevenueCatPaywall,
                RevenueCatPaywall
            >();

            // Supplies the ILogger<RevenueCatPaywall> that the service's constructor requires.
            services.AddLogging();
            return services;
        }

        public static MauiAppBuilder UseRevenueCatPaywall(this MauiAppBuilder builder)
        {
            builder.Services.AddRevenueCatPaywall();
            // The callback adds no handlers, so no handler is mapped to PaywallView here.
            builder.ConfigureMauiHandlers(handlers =>
            {
                // optional platform-specific handler registration
            });
            return builder;
        }
    }
}
