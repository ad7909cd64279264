using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.LicensingLibrary.Core;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// The booth screen, the run modes that start it from the settings, and the licence rules for
/// running the booth of the selected event.
/// </summary>
public static class PhotoBoothRunModeExtensions
{
    private const string BoothIconSvg = "<svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M4 8h3l2-3h6l2 3h3v11H4z\" /><circle cx=\"12\" cy=\"13\" r=\"3.5\" /></svg>";
    private const string SharingIconSvg = "<svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><circle cx=\"18\" cy=\"5\" r=\"3\" /><circle cx=\"6\" cy=\"12\" r=\"3\" /><circle cx=\"18\" cy=\"19\" r=\"3\" /><line x1=\"8.6\" y1=\"13.5\" x2=\"15.4\" y2=\"17.5\" /><line x1=\"15.4\" y1=\"6.5\" x2=\"8.6\" y2=\"10.5\" /></svg>";

    /// <summary>
    /// Registers <see cref="KioskPage"/>, one for the app as the sign-in and settings shells, and the
    /// booth's run modes before the pause mode: "Run as Photo Booth" starts the booth with the start
    /// parameter BlazorKiosk, "Run as Sharing Screen" with BlazorKiosk and SharingStation, as
    /// <see cref="ISecureNavigationService.NavigateToMainApplicationAsync"/> reads them.
    /// </summary>
    public static IServiceCollection AddPhotoBoothRunModes(this IServiceCollection services)
    {
        services.AddSingleton<KioskPage>();
        services.AddSingleton(sp => BoothRunMode(sp, "photobooth", "RunAsPhotoBooth", 100, BoothIconSvg, "BlazorKiosk"));
        services.AddSingleton(sp => BoothRunMode(sp, "sharingscreen", "RunAsSharingScreen", 200, SharingIconSvg, "BlazorKiosk", "SharingStation"));
        return services;
    }

    /// <summary>
    /// A run mode that starts the booth with these start parameters. An event whose booth mode the
    /// licence does not allow is not started; the GlamBot upgrade dialog is shown instead.
    /// </summary>
    private static RunModeInfo BoothRunMode(IServiceProvider sp, string id, string titleKey, int order, string iconSvg, params string[] startKeys) => new()
    {
        Id = id,
        TitleKey = titleKey,
        DescriptionKey = titleKey + "Desc",
        Resource = "Settings",
        IconSvg = iconSvg,
        Order = order,
        Action = async () =>
        {
            if (!sp.GetService<ISettingsService>().IsBoothAllowedByLicense(sp.GetService<IDeviceLicenseInfoManager>()))
            {
                sp.GetService<GlambotPlanGate>()?.ShowUpgradeDialog("run_mode");
                return;
            }

            await sp.GetRequiredService<ISecureNavigationService>().NavigateToMainApplicationAsync(
                startKeys.Select(key => new MainApplicationParameter { Key = key }).ToList());
        }
    };

    /// <summary>
    /// True when the licence allows the event's booth mode: Glambot needs the glambotrobotarm plan
    /// feature (as <see cref="Services.GlambotPlanGate"/>), the other modes need no feature. An unset
    /// mode reads as Classic, as elsewhere in the booth.
    /// </summary>
    public static bool IsBoothAllowedByLicense(this ISettingsService? settings, IDeviceLicenseInfoManager? license)
    {
        var mode = settings?.GetValue<BoothMode?>("BoothMode") ?? BoothMode.Classic;
        if (mode != BoothMode.Glambot)
            return true;

        return license?.Current?.LicenseData?.HasPlanFeature(LicenseFeatureKeys.GlambotRobotArm) ?? false;
    }
}
