/*
 * Defines the fixed string keys that name licensable features, plus an ordered list of all
 * thirteen of them. A plan grants a feature by holding the matching key in its allowed-features
 * list, and each plan flag checks for one of these keys.
 */
using System.Collections.Generic;

namespace GalriVio.LicensingLibrary.Core;

/// <summary>
/// Well-known feature flag names.
/// Keep in sync with <see cref="LicensePlan"/> (one flag per property).
/// </summary>
public static class LicenseFeatureKeys
{
    /// <summary>
    /// Keys are lowercase and matched with List.Contains, which compares strings case-sensitively,
    /// so stored entries must use these exact spellings.
    /// </summary>
    public const string SharingKiosk = "sharingkiosk";
    public const string OfflineMode = "offlinemode";
    public const string MultiLanguage = "multilanguage";
    public const string Webcam = "webcam";
    public const string Dslr = "dslr";
    public const string GoPro = "gopro";
    public const string RemoteControl = "remotecontrol";
    public const string VoiceGuidance = "voiceguidance";
    public const string LeadCaptureSurveys = "leadcapturesurveys";
    public const string AiFeatures = "aifeatures";
    public const string Payments = "payments";
    public const string GlambotRobotArm = "glambotrobotarm";
    public const string WhiteLabeling = "whitelabeling";

    /// <summary>All keys.</summary>
    public static readonly IReadOnlyList<string> All =
    [
        SharingKiosk,
        OfflineMode,
        MultiLanguage,
        Webcam,
        Dslr,
        GoPro,
        RemoteControl,
        VoiceGuidance,
        LeadCaptureSurveys,
        AiFeatures,
        Payments,
        GlambotRobotArm,
        WhiteLabeling
    ];
}
