using GalriVio.Client.RevenueCatLibrary.Interfaces;
using GalriVio.Client.RevenueCatLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.RevenueCatLibrary.Extensions
{
    public static class RevenueCatBillingServiceExtensions
    {
        /// <summary>
        /// Registers the RevenueCat billing as one shared instance. With an API key it is
        /// initialised when first resolved; with null it waits for a later Initialize.
        /// </summary>
        public static IServiceCollection AddRevenueCatBilling(this IServiceCollection services, string? apiKey)
        {
            services.AddSingleton<IRevenueCatBilling>(_ =>
            {
                var billing = new RevenueCatBilling();
                if (!string.IsNullOrWhiteSpace(apiKey))
                    billing.Initialize(apiKey);
                return billing;
            });
            return services;
        }
    }
}
