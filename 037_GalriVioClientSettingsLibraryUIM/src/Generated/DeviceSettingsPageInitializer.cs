using System.Linq;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Generated;

/// <summary>
/// Registers the "devicesettings" sub-page during the app's service-init phase,
/// after all libraries have registered their services.
///
/// On Android the page is only visible when at least one guest screen zoom
/// registration exists; on all other platforms it is always visible.
/// </summary>
internal sealed class DeviceSettingsPageInitializer : IMauiInitializeService
{
    public const string PageId = "devicesettings";
    public const string SystemSection = "System";

    /// <summary>
    /// Inline SVG for the row icon. Strokes use currentColor, so it follows the surrounding text
    /// color.
    /// </summary>
    private const string Icon = "<svg viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='1.8' " +
                                "stroke-linecap='round' stroke-linejoin='round'><rect x='4' y='4' width='16' " +
                                "height='16' rx='2'/><rect x='9' y='9' width='6' height='6'/>" +
                                "<line x1='9' y1='1' x2='9' y2='4'/><line x1='15' y1='1' x2='15' y2='4'/>" +
                                "<line x1='9' y1='20' x2='9' y2='23'/><line x1='15' y1='20' x2='15' y2='23'/>" +
                                "<line x1='20' y1='9' x2='23' y2='9'/><line x1='20' y1='14' x2='23' y2='14'/>" +
                                "<line x1='1' y1='9' x2='4' y2='9'/><line x1='1' y1='14' x2='4' y2='14'/></svg>";

    /// <summary>
    /// Runs after every library has registered its services, so GetServices sees all
    /// GuestScreenZoomRegistration entries. With none, the page stays hidden on Android.
    /// </summary>
    public void Initialize(IServiceProvider services)
    {
        // Both flags are computed once and captured by the visibility lambda. Registrations or
        // state that change later never alter visibility.
        var hasZoom = services.GetServices<GuestScreenZoomRegistration>().Any();
        var isAndroid = DeviceInfo.Platform == DevicePlatform.Android;

        // Non-Android builds: unconditionally visible. On Android the row is shown
        // only when a guest screen zoom registration was found at startup.
        services.RegisterDynamicSubPage(
            new SettingsSubPageInfo
            {
                Id = PageId,
                SvgIcon = Icon,
                SectionGroup = SystemSection,
                IsVisibleCondition = () => !isAndroid || hasZoom
            },
            "DeviceSettings",
            "DeviceSettingsDescription",
            "DeviceSettings",
            "Settings");
    }
}
