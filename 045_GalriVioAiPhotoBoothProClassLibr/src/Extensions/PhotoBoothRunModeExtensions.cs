using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.LicensingLibrary.Core;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// Licence rules for running the booth of the selected event.
/// </summary>
public static class PhotoBoothRunModeExtensions
{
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
