/*
 * Describes a license plan with an identifier, a name, pricing and a list of granted feature keys.
 * Each boolean flag is computed on every read by searching that list for one key from
 * LicenseFeatureKeys. Nothing is cached, so editing the list changes the flags at once.
 */
using System.Collections.Generic;

namespace GalriVio.LicensingLibrary.Core;

public class LicensePlan
{

    #region Properties
    public string Identifier { get; set; }
    public int PriceMontlyCents { get; set; } 
    public int PriceAnuallyCents { get; set; }
    public string Name { get; set; }
    public string Desctiption { get; set; }
    #endregion

    #region Properties - Features
    /// <summary>
    /// Starts empty, so every flag reads false on a new plan. Assigning null through the setter
    /// makes each flag throw NullReferenceException. Duplicate keys are harmless.
    /// </summary>
    public List<string> AllowedFeaturesList { get; set; } = new();

    #endregion

    #region Constructor
    public LicensePlan(){}

    #endregion

    #region Feature Flags
    /// <summary>
    /// For the list ["webcam", "Dslr"], WebcamEnabled is true but DslrEnabled is false, since
    /// "Dslr" differs in case from "dslr".
    /// </summary>
    public bool SharingKiosk => AllowedFeaturesList.Contains(LicenseFeatureKeys.SharingKiosk);
    public bool OfflineMode => AllowedFeaturesList.Contains(LicenseFeatureKeys.OfflineMode);
    public bool MultiLanguage => AllowedFeaturesList.Contains(LicenseFeatureKeys.MultiLanguage);
    public bool WebcamEnabled => AllowedFeaturesList.Contains(LicenseFeatureKeys.Webcam);
    public bool DslrEnabled => AllowedFeaturesList.Contains(LicenseFeatureKeys.Dslr);
    public bool GoPro => AllowedFeaturesList.Contains(LicenseFeatureKeys.GoPro);
    public bool RemoteControlByPhone => AllowedFeaturesList.Contains(LicenseFeatureKeys.RemoteControl);
    public bool VoiceGuidance => AllowedFeaturesList.Contains(LicenseFeatureKeys.VoiceGuidance);
    public bool LeadCaptureSurveys => AllowedFeaturesList.Contains(LicenseFeatureKeys.LeadCaptureSurveys);
    public bool AiFeatures => AllowedFeaturesList.Contains(LicenseFeatureKeys.AiFeatures);
    public bool PaymentsAllowed => AllowedFeaturesList.Contains(LicenseFeatureKeys.Payments);
    public bool GlambotRobotArm => AllowedFeaturesList.Contains(LicenseFeatureKeys.GlambotRobotArm);
    public bool WhilteLabeling => AllowedFeaturesList.Contains(LicenseFeatureKeys.WhiteLabeling);

    #endregion
}
