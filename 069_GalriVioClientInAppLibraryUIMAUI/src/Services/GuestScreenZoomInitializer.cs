/*
 * At MAUI startup, adds GuestScreenZoomPercent to the device setting keys, but only if a settings
 * service can be resolved.
 */
namespace GalriVio.Client.InAppLibrary.UI.MAUI.Services;

using GalriVio.Client.SettingsLibrary.Interfaces;
using Microsoft.Maui.Hosting;

internal sealed class GuestScreenZoomInitializer : IMauiInitializeService
{
    public void Initialize(IServiceProvider services)
    {
        (services.GetService(typeof(ISettingsService)) as ISettingsService)?
            .AddDeviceSettingKeys(new[] { "GuestScreenZoomPercent" });
    }
}
