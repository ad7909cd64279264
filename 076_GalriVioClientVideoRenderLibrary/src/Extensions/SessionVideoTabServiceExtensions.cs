/*
 * Registers a singleton SessionSettingsTabInfo for the video settings tab, with its id, label key,
 * order 20 and SessionSettingsVideoTab as the component; calling it again adds nothing.
 */
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Blazor.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Extensions
{
    public static class SessionVideoTabServiceExtensions
    {
        public const string VideoTabId = "video360";

        public static IServiceCollection AddSessionVideoTab(this IServiceCollection services)
        {
            // Scans existing descriptors so a repeated call adds no second tab with this id; only
            // instance registrations are matched, not factory or type registrations.
            foreach (var descriptor in services)
            {
                if (descriptor.ImplementationInstance is SessionSettingsTabInfo instance
                    && instance.Id == VideoTabId)
                {
                    return services;
                }
            }

            services.AddSingleton(new SessionSettingsTabInfo
            {
                Id = VideoTabId,
                LabelKey = "Video360Tab",
                Order = 20,
                ComponentType = typeof(SessionSettingsVideoTab)
            });
            return services;
        }
    }
}
