using GalriVio.BaseClassLibrary.Core.Settings;
using GalriVio.SettingsLibrary.Core.Constants;

namespace GalriVio.PhotoBoothLibrary.Core.Constants;

/// <summary>
/// Provides canonical setting sets for PhotoBooth consumers.
/// </summary>
public static class PhotoBoothSettingSets
{
    /// <summary>
    /// Canonical key type order.
    /// </summary>
    public static readonly IReadOnlyList<Type> KeyClasses =
    [
        typeof(SettingsBaseKeys),
        typeof(SettingsKeys),
        typeof(GalriVio.PaymentLibrary.Core.Constants.PaymentSettingsKeys),
        typeof(GalriVio.EmailServiceLibrary.Core.Constants.EmailSettingsKeys),
        typeof(GalriVio.SmsServiceLibrary.Core.Constants.SmsSettingsKeys),
        typeof(GalriVio.PrintLibrary.Core.Constants.PrintSettingsKeys),
        typeof(GalriVio.CaptureLibrary.Core.Constants.CaptureSettingsKeys),
        typeof(GalriVio.LeadCaptureBadgeLibrary.Core.Constants.LeadBadgeClientSettingsKeys),
        typeof(GalriVio.SessionManagementLibrary.Core.Constants.SessionSettingsKeys),
        typeof(GalriVio.TemplateManagementLibrary.Core.Constants.TemplateSettingsKeys),
        typeof(GalriVio.AiEffectLibrary.Core.Constants.AiEffectSettingsKeys),
        typeof(GalriVio.AiMotionVideoLibrary.Core.Constants.AiMotionSettingsKeys),
        typeof(GalriVio.FaceSwapLibrary.Core.Constants.FaceSwapSettingsKeys),
        typeof(GalriVio.VideoToAiVideoLibrary.Core.Constants.VideoToAiVideoSettingsKeys),
        typeof(GalriVio.InAppLibrary.Core.Constants.InAppScreenKeys),
        typeof(GalriVio.InAppLibrary.Core.Constants.SharingScreenKeys),
        typeof(GalriVio.SharingLibrary.Core.Constants.SharingSettingsKeys),
        typeof(GalriVio.PhotoCaptureFlowLibrary.Core.Constants.CaptureFlowSettingsKeys),
        typeof(GalriVio.RoboticsLibrary.Core.Constants.RoboticsSettingsKeys)
    ];
}
