using GalriVio.Client.SmsServiceLibrary.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.SmsServiceLibrary.Services
{
    /// <summary>
    /// Extension methods for registering the SMS services.
    /// </summary>
    public static class SmsServiceLibraryExtensions
    {
        /// <summary>
        /// Registers the SMS result repository, the SMS service, its cloud sync service and the
        /// Twilio account service, each once as a singleton.
        /// </summary>
        public static IServiceCollection AddSmsServiceLibrary(this IServiceCollection services)
        {
            services.TryAddSingleton<SmsResultRepository>();
            services.TryAddSingleton<SmsService>();
            services.TryAddSingleton<SmsResultCloudSyncService>();
            services.TryAddSingleton<TwilioSmsService>();

            return services;
        }
    }
}
