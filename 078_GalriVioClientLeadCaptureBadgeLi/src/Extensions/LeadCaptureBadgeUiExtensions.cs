using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.LeadCaptureBadgeLibrary.Extensions;
using GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Localization;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;
using System;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Extensions;

/// <summary>
/// Lead Capture Badge Library UI extension methods
/// </summary>
public static class LeadCaptureBadgeUiExtensions
{
    private const string BadgeIconSvg =
        "<svg viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='1.8' stroke-linecap='round' stroke-linejoin='round'>" +
        "<path d='M3 7V5a2 2 0 0 1 2-2h2M17 3h2a2 2 0 0 1 2 2v2M21 17v2a2 2 0 0 1-2 2h-2M7 21H5a2 2 0 0 1-2-2v-2'/>" +
        "<path d='M7 8v8M10 8v8M13 8v8M16 8v8'/></svg>";

    /// <summary>
    /// Add Lead Capture Badge UI services to service collection
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <returns>Service collection</returns>
    public static IServiceCollection AddLeadCaptureBadgeUi(this IServiceCollection services)
    {
        // The UI layer adds no services of its own, only the core badge services.
        return services.AddLeadCaptureBadgeServices();
    }

    /// <summary>
    /// Add Lead Capture Badge UI routing
    /// </summary>
    /// <param name="routingConfig">Routing configuration</param>
    public static void AddLeadCaptureBadgeRoutes(this BlazorRoutingConfiguration routingConfig)
    {
        // Adds this assembly so the Blazor router finds its routable components.
        routingConfig.AdditionalAssemblies.Add(typeof(LeadCaptureBadgeUiExtensions).Assembly);
    }

    /// <summary>
    /// Register the badge scanning settings sub-page.
    /// </summary>
    /// <param name="services">Service provider</param>
    /// <param name="sectionGroup">Settings section group of the sub-page</param>
    public static void RegisterBadgeScanningPage(this IServiceProvider services, string sectionGroup = "Run")
    {
        services.RegisterDynamicSubPage(
            new SettingsSubPageInfo
            {
                Id = "badgescanning",
                SvgIcon = BadgeIconSvg,
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                SectionGroup = sectionGroup
            },
            "BadgeScanning",
            "BadgeScanningDescription",
            "BadgeScanning",
            LeadBadgeResource.SetName);
    }
}
