namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Localization {
    using System;
    
    
    internal partial class SettingsResource {
        
        /// <summary>
        ///   Looks up a localized string similar to Touch your event QR Code here to start your image transformation experience.
        /// </summary>
        internal static string TouchToStartLabel {
            get {
                return ResourceManager.GetString("TouchToStartLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enrich every photo with your own overlays. Add text, logos, badges, or transparent PNG layers to personalize each activation.
        /// </summary>
        internal static string TourAddLayersBody {
            get {
                return ResourceManager.GetString("TourAddLayersBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Custom Layers.
        /// </summary>
        internal static string TourAddLayersTitle {
            get {
                return ResourceManager.GetString("TourAddLayersTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instantly regenerate variations with fresh prompts. This studio is made for quick iteration and inspiration!.
        /// </summary>
        internal static string TourCanvasToolsBody {
            get {
                return ResourceManager.GetString("TourCanvasToolsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generation Studio Tools.
        /// </summary>
        internal static string TourCanvasToolsTitle {
            get {
                return ResourceManager.GetString("TourCanvasToolsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arrange overlays, toggle visibility, and adjust opacity. Tap any layer to open the properties panel on the right.
        /// </summary>
        internal static string TourLayersPanelBody {
            get {
                return ResourceManager.GetString("TourLayersPanelBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Layers Panel.
        /// </summary>
        internal static string TourLayersPanelTitle {
            get {
                return ResourceManager.GetString("TourLayersPanelTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adjust transform, color, and appearance) for the selected background, watermark, or custom layer.
        /// </summary>
        internal static string TourPropertiesBody {
            get {
                return ResourceManager.GetString("TourPropertiesBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Travel.
        /// </summary>
        internal static string Travel {
            get {
                return ResourceManager.GetString("Travel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trial.
        /// </summary>
        internal static string Trial {
            get {
                return ResourceManager.GetString("Trial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are in a 10 day free trial for Basic plan. Upgrade before the trial end.
        /// </summary>
        internal static string TrialBannerSub {
            get {
                return ResourceManager.GetString("TrialBannerSub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trial Subscription.
        /// </summary>
        internal static string TrialSubscription {
            get {
                return ResourceManager.GetString("TrialSubscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trial Text.
        /// </summary>
        internal static string TrialText {
            get {
                return ResourceManager.GetString("TrialText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A website address where guests are directed after completing the experience.
        /// </summary>
        internal static string TrialTextDesc {
            get {
                return ResourceManager.GetString("TrialTextDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} users using trial now.
        /// </summary>
        internal static string TrialUser {
            get {
                return ResourceManager.GetString("TrialUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Triangle.
        /// </summary>
        internal static string Triangle {
            get {
                return ResourceManager.GetString("Triangle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auth Token.
        /// </summary>
        internal static string TwilioAuthTokenHint {
            get {
                return ResourceManager.GetString("TwilioAuthTokenHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect.
        /// </summary>
        internal static string TwilioConnectBtn {
            get {
                return ResourceManager.GetString("TwilioConnectBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter your phone number, select a verification method . we&apos;ll check your number, find your sender identity automatically, and connect your account.
        /// </summary>
        internal static string TwilioConnectDesc {
            get {
                return ResourceManager.GetString("TwilioConnectDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio connected &amp; saved.
        /// </summary>
        internal static string TwilioConnectedClosing {
            get {
                return ResourceManager.GetString("TwilioConnectedClosing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio Connected.
        /// </summary>
        internal static string TwilioConnectedLabel {
            get {
                return ResourceManager.GetString("TwilioConnectedLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio connected & saved.
        /// </summary>
        internal static string TwilioConnectedStatus {
            get {
                return ResourceManager.GetString("TwilioConnectedStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio connection failed..
        /// </summary>
        internal static string TwilioConnectFailedMsg {
            get {
                return ResourceManager.GetString("TwilioConnectFailedMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio Conencting.
        /// </summary>
        internal static string TwilioConnectingStatus {
            get {
                return ResourceManager.GetString("TwilioConnectingStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio connection failed..
        /// </summary>
        internal static string TwilioConnectionFailed {
            get {
                return ResourceManager.GetString("TwilioConnectionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect Twilio.
        /// </summary>
        internal static string TwilioConnectModalTitle {
            get {
                return ResourceManager.GetString("TwilioConnectModalTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continue.
        /// </summary>
        internal static string TwilioConnectVerifyBtn {
            get {
                return ResourceManager.GetString("TwilioConnectVerifyBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string for the sender phone number example.
        /// </summary>
        internal static string TwilioFromPhoneLabel {
            get {
                return ResourceManager.GetString("TwilioFromPhoneLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio.
        /// </summary>
        internal static string TwilioLogin {
            get {
                return ResourceManager.GetString("TwilioLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Phone Number.
        /// </summary>
        internal static string TwilioPhoneNumber {
            get {
                return ResourceManager.GetString("TwilioPhoneNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Phone Number is required..
        /// </summary>
        internal static string TwilioPhoneRequired {
            get {
                return ResourceManager.GetString("TwilioPhoneRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio connection failed. Service not found..
        /// </summary>
        internal static string TwilioServiceNotFound {
            get {
                return ResourceManager.GetString("TwilioServiceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SID Found.
        /// </summary>
        internal static string TwilioSidFoundStatus {
            get {
                return ResourceManager.GetString("TwilioSidFoundStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twilio Verifying.
        /// </summary>
        internal static string TwilioVerifyingStatus {
            get {
                return ResourceManager.GetString("TwilioVerifyingStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calibration cancelled. You can still use it as-is; the full-sheet image will be resized on print..
        /// </summary>
        internal static string TwoInchCutCalibrateCancelled {
            get {
                return ResourceManager.GetString("TwoInchCutCalibrateCancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer not calibrated. Click cut a strip, verify the dashed and solid lines coincide, then re-check..
        /// </summary>
        internal static string TwoInchCutNeedsCalibration {
            get {
                return ResourceManager.GetString("TwoInchCutNeedsCalibration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No default printer was found.
        /// </summary>
        internal static string TwoInchCutNoPrinter {
            get {
                return ResourceManager.GetString("TwoInchCutNoPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detection, printing, and calibration are not yet supported on this platform. You can use the editor and cutting in Windows; you can print from iOS/Android with a Normal template..
        /// </summary>
        internal static string TwoInchCutNotSupported {
            get {
                return ResourceManager.GetString("TwoInchCutNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only the 4×6 (2×6&quot;) printer can print this layout. The printer in use: {0} ({1}×{2}).
        /// </summary>
        internal static string TwoInchCutOnlyFourBySix {
            get {
                return ResourceManager.GetString("TwoInchCutOnlyFourBySix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: {1}×{2} (×2). Not using the default template — make calibration and print sizes match..
        /// </summary>
        internal static string TwoInchCutReady {
            get {
                return ResourceManager.GetString("TwoInchCutReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        internal static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UI Colors.
        /// </summary>
        internal static string UIColors {
            get {
                return ResourceManager.GetString("UIColors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign brand colors for the tabs, side app, publish button, entire event overlay, and visualization interface guests see when the connect button is tapped. .
        /// </summary>
        internal static string UIColorsDesc {
            get {
                return ResourceManager.GetString("UIColorsDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Let&apos;s make this microsite your own. Start by uploading a logo and setting your brand UI colors. Guests will experience your custom-branded domain.
        /// </summary>
        internal static string UIColorsDescMicrosite {
            get {
                return ResourceManager.GetString("UIColorsDescMicrosite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This is an Ultimate plan feature. Upgrade your subscription to access it and customize your experience..
        /// </summary>
        internal static string UltimateFeatureLockedDesc {
            get {
                return ResourceManager.GetString("UltimateFeatureLockedDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ultimate Feature.
        /// </summary>
        internal static string UltimateFeatureLockedText {
            get {
                return ResourceManager.GetString("UltimateFeatureLockedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ultimate Plan.
        /// </summary>
        internal static string UltimatePlan {
            get {
                return ResourceManager.GetString("UltimatePlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ultimate Subscription.
        /// </summary>
        internal static string UltimateSubscription {
            get {
                return ResourceManager.GetString("UltimateSubscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ultra realistic.
        /// </summary>
        internal static string UltraRealistic {
            get {
                return ResourceManager.GetString("UltraRealistic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undo.
        /// </summary>
        internal static string Undo {
            get {
                return ResourceManager.GetString("Undo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undo last change.
        /// </summary>
        internal static string UndoTooltip {
            get {
                return ResourceManager.GetString("UndoTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ungroup.
        /// </summary>
        internal static string Ungroup {
            get {
                return ResourceManager.GetString("Ungroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your device {0} currency is not supported. Currency converting to through country selection..
        /// </summary>
        internal static string UnsupportedCurrency {
            get {
                return ResourceManager.GetString("UnsupportedCurrency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update available.
        /// </summary>
        internal static string UpdateAvailable {
            get {
                return ResourceManager.GetString("UpdateAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Available!.
        /// </summary>
        internal static string UpdateAvailableTitle {
            get {
                return ResourceManager.GetString("UpdateAvailableTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        internal static string UpdateBannerSub {
            get {
                return ResourceManager.GetString("UpdateBannerSub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Event Name with &apos;{0}&apos;.
        /// </summary>
        internal static string UpdateEventNameDesc {
            get {
                return ResourceManager.GetString("UpdateEventNameDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Now.
        /// </summary>
        internal static string UpdateNow {
            get {
                return ResourceManager.GetString("UpdateNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade to {0} to see your unlimited {1}.
        /// </summary>
        internal static string UpgradeDesc {
            get {
                return ResourceManager.GetString("UpgradeDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade your plan to unlock {0}.
        /// </summary>
        internal static string UpgradePlan_Html {
            get {
                return ResourceManager.GetString("UpgradePlan_Html", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade to remove the limit.
        /// </summary>
        internal static string UpgradePlan_Html_BasicToPro {
            get {
                return ResourceManager.GetString("UpgradePlan_Html_BasicToPro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade your plan to Ultimate to unlock Anime, Claymation, and Mascot.
        /// </summary>
        internal static string UpgradePlan_Html_BasicToUltimate {
            get {
                return ResourceManager.GetString("UpgradePlan_Html_BasicToUltimate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade your plan to Ultimate to unlock Anime, Claymation, Mascot, Photography Enhancer, and Background Eraser.
        /// </summary>
        internal static string UpgradePlan_Html_ProToUltimate {
            get {
                return ResourceManager.GetString("UpgradePlan_Html_ProToUltimate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade to Basic now.
        /// </summary>
        internal static string UpgradeToBasicNow {
            get {
                return ResourceManager.GetString("UpgradeToBasicNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade To Pro.
        /// </summary>
        internal static string UpgradeToPro {
            get {
                return ResourceManager.GetString("UpgradeToPro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade To Pro Now.
        /// </summary>
        internal static string UpgradeToProNow {
            get {
                return ResourceManager.GetString("UpgradeToProNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade to Pro and unlock {0}.
        /// </summary>
        internal static string UpgradeToProUnlock {
            get {
                return ResourceManager.GetString("UpgradeToProUnlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade To Ultimate.
        /// </summary>
        internal static string UpgradeToUltimate {
            get {
                return ResourceManager.GetString("UpgradeToUltimate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade To Ultimate Now.
        /// </summary>
        internal static string UpgradetoUltimateNow {
            get {
                return ResourceManager.GetString("UpgradetoUltimateNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload an image.
        /// </summary>
        internal static string UploadAnImage {
            get {
                return ResourceManager.GetString("UploadAnImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload a background image guests will see behind the activation area and share platforms..
        /// </summary>
        internal static string UploadBackgroundDesc {
            get {
                return ResourceManager.GetString("UploadBackgroundDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose an image with a maximum size of 1 MB and optimal resolution of 64x64 pixels..
        /// </summary>
        internal static string UploadBgDesc {
            get {
                return ResourceManager.GetString("UploadBgDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload a square logo for the platform in 512×512px, recommended max size is 1MB..
        /// </summary>
        internal static string UploadCustomAppLogo {
            get {
                return ResourceManager.GetString("UploadCustomAppLogo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload square logo.
        /// </summary>
        internal static string UploadCustomAppSquareLogo {
            get {
                return ResourceManager.GetString("UploadCustomAppSquareLogo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload image or video.
        /// </summary>
        internal static string UploadCustomImageVideo {
            get {
                return ResourceManager.GetString("UploadCustomImageVideo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload the event to the cloud. This will create a unique web link to run the experience for your guests..
        /// </summary>
        internal static string UploadEvent {
            get {
                return ResourceManager.GetString("UploadEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The size of the uploaded image must be 512×512. Uploaded scr photos are anonymous and will be automatically deleted after 24 hours.Note: Ensure that the uploaded photos do not contain any illegal or inappropriate content. For more details, please refer to: Terms of Service, Privacy Policy and Destination Content Policy..
        /// </summary>
        internal static string UploadFormats {
            get {
                return ResourceManager.GetString("UploadFormats", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Image.
        /// </summary>
        internal static string UploadImage {
            get {
                return ResourceManager.GetString("UploadImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Images.
        /// </summary>
        internal static string UploadImages {
            get {
                return ResourceManager.GetString("UploadImages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process is in progress, please wait.
        /// </summary>
        internal static string UploadingEvent {
            get {
                return ResourceManager.GetString("UploadingEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload your event logo which will appear in your event landing page.
        /// </summary>
        internal static string UploadLogoDesc {
            get {
                return ResourceManager.GetString("UploadLogoDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Logo.
        /// </summary>
        internal static string UploadLogoMicrosite {
            get {
                return ResourceManager.GetString("UploadLogoMicrosite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep it simple — drop the file name and paste your logo from your computer clipboard, or drag-and-drop from your photo gallery..
        /// </summary>
        internal static string UploadLogoMicrositeDesc {
            get {
                return ResourceManager.GetString("UploadLogoMicrositeDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Originals.
        /// </summary>
        internal static string UploadOriginals {
            get {
                return ResourceManager.GetString("UploadOriginals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload multiple images in-bulk and label them for your experience. You can include a reference image for pictures you want to replicate..
        /// </summary>
        internal static string UploadOriginalsDesc {
            get {
                return ResourceManager.GetString("UploadOriginalsDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Photo.
        /// </summary>
        internal static string UploadPhoto {
            get {
                return ResourceManager.GetString("UploadPhoto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload variables.
        /// </summary>
        internal static string Uploadvariables {
            get {
                return ResourceManager.GetString("Uploadvariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Your Own Photo.
        /// </summary>
        internal static string UploadYourOwnPhoto {
            get {
                return ResourceManager.GetString("UploadYourOwnPhoto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upper Body.
        /// </summary>
        internal static string UpperBody {
            get {
                return ResourceManager.GetString("UpperBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Usable Variables.
        /// </summary>
        internal static string UsableVariables {
            get {
                return ResourceManager.GetString("UsableVariables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use again.
        /// </summary>
        internal static string UseAgain {
            get {
                return ResourceManager.GetString("UseAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use as background.
        /// </summary>
        internal static string UseAsBackground {
            get {
                return ResourceManager.GetString("UseAsBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use this image as background image for custom text app.
        /// </summary>
        internal static string UseAsBackgroundDesc {
            get {
                return ResourceManager.GetString("UseAsBackgroundDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use as Cover.
        /// </summary>
        internal static string UseAsCover {
            get {
                return ResourceManager.GetString("UseAsCover", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Custom Buttons.
        /// </summary>
        internal static string UseCustomButtons {
            get {
                return ResourceManager.GetString("UseCustomButtons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Default Buttons.
        /// </summary>
        internal static string UseDefaultButtons {
            get {
                return ResourceManager.GetString("UseDefaultButtons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Existing.
        /// </summary>
        internal static string UseExisting {
            get {
                return ResourceManager.GetString("UseExisting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If toggle is on, you will use current uploaded images to make another generation. If toggle is off, you will start a fresh generation..
        /// </summary>
        internal static string UseExistingDesc {
            get {
                return ResourceManager.GetString("UseExistingDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use System Keyboard.
        /// </summary>
        internal static string UseSystemKeyboard {
            get {
                return ResourceManager.GetString("UseSystemKeyboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview results using custom keyboard. If you&apos;ve enabled the application panel, double-click the messages field to open this panel and use our custom keyboard instead of the system keyboard..
        /// </summary>
        internal static string UseSystemKeyboardDesc {
            get {
                return ResourceManager.GetString("UseSystemKeyboardDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Using Reference Image(s).
        /// </summary>
        internal static string UsingReferenceImages {
            get {
                return ResourceManager.GetString("UsingReferenceImages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Validation Error.
        /// </summary>
        internal static string ValidationError {
            get {
                return ResourceManager.GetString("ValidationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify Connection.
        /// </summary>
        internal static string VerifyConnection {
            get {
                return ResourceManager.GetString("VerifyConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify our system can communicate with your Woo store..
        /// </summary>
        internal static string VerifyConnectionDesc {
            get {
                return ResourceManager.GetString("VerifyConnectionDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify Domain.
        /// </summary>
        internal static string VerifyDomain {
            get {
                return ResourceManager.GetString("VerifyDomain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verifying Domain.
        /// </summary>
        internal static string VerifyingDomain {
            get {
                return ResourceManager.GetString("VerifyingDomain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version.
        /// </summary>
        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical.
        /// </summary>
        internal static string Vertical {
            get {
                return ResourceManager.GetString("Vertical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical Position.
        /// </summary>
        internal static string VerticalPosition {
            get {
                return ResourceManager.GetString("VerticalPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical Position.
        /// </summary>
        internal static string VerticalPositionLabel {
            get {
                return ResourceManager.GetString("VerticalPositionLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical Scale.
        /// </summary>
        internal static string VerticalScale {
            get {
                return ResourceManager.GetString("VerticalScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video.
        /// </summary>
        internal static string Video {
            get {
                return ResourceManager.GetString("Video", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video and Animated GIF.
        /// </summary>
        internal static string VideoAndGif {
            get {
                return ResourceManager.GetString("VideoAndGif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video Animation.
        /// </summary>
        internal static string VideoAnimations {
            get {
                return ResourceManager.GetString("VideoAnimations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optional effects generated from still images.
        /// </summary>
        internal static string VideoAnimationsDesc {
            get {
                return ResourceManager.GetString("VideoAnimationsDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video with audio.
        /// </summary>
        internal static string VideoAudio {
            get {
                return ResourceManager.GetString("VideoAudio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video Duration.
        /// </summary>
        internal static string VideoDuration {
            get {
                return ResourceManager.GetString("VideoDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video Effects Active.
        /// </summary>
        internal static string VideoEffectsActive {
            get {
                return ResourceManager.GetString("VideoEffectsActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print.
        /// </summary>
        internal static string VideoPrint {
            get {
                return ResourceManager.GetString("VideoPrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fullscreen Printing Templates.
        /// </summary>
        internal static string VideoPrintTemplates {
            get {
                return ResourceManager.GetString("VideoPrintTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View.
        /// </summary>
        internal static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Visit Cloud Archive.
        /// </summary>
        internal static string ViewCloudArchive {
            get {
                return ResourceManager.GetString("ViewCloudArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Media.
        /// </summary>
        internal static string ViewMedia {
            get {
                return ResourceManager.GetString("ViewMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Prompt.
        /// </summary>
        internal static string ViewPrompt {
            get {
                return ResourceManager.GetString("ViewPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Update.
        /// </summary>
        internal static string ViewUpdate {
            get {
                return ResourceManager.GetString("ViewUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Virtual camera is not streaming. Please start streaming first..
        /// </summary>
        internal static string VirtualCameraNotStreamingMessage {
            get {
                return ResourceManager.GetString("VirtualCameraNotStreamingMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Voice Guidance.
        /// </summary>
        internal static string VoiceGuidance {
            get {
                return ResourceManager.GetString("VoiceGuidance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable voice guidance to guide users through each step.
        /// </summary>
        internal static string VoiceGuidanceDesc {
            get {
                return ResourceManager.GetString("VoiceGuidanceDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable voice guidance to help guests navigate through the experience.
        /// </summary>
        internal static string VoiceGuidanceDescription {
            get {
                return ResourceManager.GetString("VoiceGuidanceDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When active, the user will receive audio instructions while using the app. .
        /// </summary>
        internal static string VoiceGuidanceSwitchDescription {
            get {
                return ResourceManager.GetString("VoiceGuidanceSwitchDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Voice selection.
        /// </summary>
        internal static string VoicesTab {
            get {
                return ResourceManager.GetString("VoicesTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for Live Preview to be Start....
        /// </summary>
        internal static string WaitingForLivePreviewStart {
            get {
                return ResourceManager.GetString("WaitingForLivePreviewStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Watermark settings.
        /// </summary>
        internal static string WatermarkDesc {
            get {
                return ResourceManager.GetString("WatermarkDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload an image to use as a watermark overlay on generated images..
        /// </summary>
        internal static string WatermarkImageDesc {
            get {
                return ResourceManager.GetString("WatermarkImageDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Watermark Image.
        /// </summary>
        internal static string WatermarkImageTitle {
            get {
                return ResourceManager.GetString("WatermarkImageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Watermark.
        /// </summary>
        internal static string WatermarkTitle {
            get {
                return ResourceManager.GetString("WatermarkTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White Balance.
        /// </summary>
        internal static string WB {
            get {
                return ResourceManager.GetString("WB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weather.
        /// </summary>
        internal static string Weather {
            get {
                return ResourceManager.GetString("Weather", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Webcam.
        /// </summary>
        internal static string Webcam {
            get {
                return ResourceManager.GetString("Webcam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome.
        /// </summary>
        internal static string Welcome {
            get {
                return ResourceManager.GetString("Welcome", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome Screen.
        /// </summary>
        internal static string WelcomeScreen {
            get {
                return ResourceManager.GetString("WelcomeScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define what happens in the camera application when the app starts. This screen will be displayed at the end of application.
        /// </summary>
        internal static string WelcomeScreenDesc {
            get {
                return ResourceManager.GetString("WelcomeScreenDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Welcome Screen.
        /// </summary>
        internal static string WelcomeScreenEdit {
            get {
                return ResourceManager.GetString("WelcomeScreenEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Personalize the welcome text, typography and brand logo for guest using the experience.
        /// </summary>
        internal static string WelcomeScreenEditDesc {
            get {
                return ResourceManager.GetString("WelcomeScreenEditDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The welcome screen prepares every guest to experience your custom-branded event.
        /// </summary>
        internal static string WelcomeScreenTextsDesc {
            get {
                return ResourceManager.GetString("WelcomeScreenTextsDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome Sub-title.
        /// </summary>
        internal static string WelcomeSubTitle {
            get {
                return ResourceManager.GetString("WelcomeSubTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome Texts.
        /// </summary>
        internal static string WelcomeTab {
            get {
                return ResourceManager.GetString("WelcomeTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Introduce your event with a headline and subtitle on the welcome screen on your event.
        /// </summary>
        internal static string WelcomeTitle {
            get {
                return ResourceManager.GetString("WelcomeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WhatsApp.
        /// </summary>
        internal static string WhatsApp {
            get {
                return ResourceManager.GetString("WhatsApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Account ID can be found by access twilio console.
        /// </summary>
        internal static string WhatsAppAccountIdBottomText {
            get {
                return ResourceManager.GetString("WhatsAppAccountIdBottomText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick library to send WhatsApp messages.
        /// </summary>
        internal static string WhatsAppCountryCodeBottomText {
            get {
                return ResourceManager.GetString("WhatsAppCountryCodeBottomText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Must be added as a Phone Number to your Meta Business Account.
        /// </summary>
        internal static string WhatsAppFromNumberBottomText {
            get {
                return ResourceManager.GetString("WhatsAppFromNumberBottomText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message.
        /// </summary>
        internal static string WhatsAppMessage {
            get {
                return ResourceManager.GetString("WhatsAppMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ensure that the uploaded photos do not contain any illegal or inappropriate content. For more details, please refer to: Terms of Service, Privacy Policy and Destination Content Policy..
        /// </summary>
        internal static string WhatsAppMessageBottomText {
            get {
                return ResourceManager.GetString("WhatsAppMessageBottomText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Characters.
        /// </summary>
        internal static string WhatsAppMessageCharacterCount {
            get {
                return ResourceManager.GetString("WhatsAppMessageCharacterCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type your WhatsApp message.
        /// </summary>
        internal static string WhatsAppMessagePlaceholder {
            get {
                return ResourceManager.GetString("WhatsAppMessagePlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure your WhatsApp message settings and credentials for Twilio service.
        /// </summary>
        internal static string WhatsAppMessageSubtitle {
            get {
                return ResourceManager.GetString("WhatsAppMessageSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Provider.
        /// </summary>
        internal static string WhatsAppProvider {
            get {
                return ResourceManager.GetString("WhatsAppProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose the provider you need for WhatsApp messages provider .
        /// </summary>
        internal static string WhatsAppProviderSubtitle {
            get {
                return ResourceManager.GetString("WhatsAppProviderSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authenticaton token can be found by access twilio console.
        /// </summary>
        internal static string WhatsAppSecureKeyBottomText {
            get {
                return ResourceManager.GetString("WhatsAppSecureKeyBottomText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WhatsApp Sharing.
        /// </summary>
        internal static string WhatsAppSharing {
            get {
                return ResourceManager.GetString("WhatsAppSharing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure your WhatsApp settings and credentials for Twilio service.
        /// </summary>
        internal static string WhatsAppSubtitle {
            get {
                return ResourceManager.GetString("WhatsAppSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When to Request Email Address.
        /// </summary>
        internal static string WhenToRequestLeadCapture {
            get {
                return ResourceManager.GetString("WhenToRequestLeadCapture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When to Show Survey.
        /// </summary>
        internal static string WhenToShowSurvey {
            get {
                return ResourceManager.GetString("WhenToShowSurvey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Override.
        /// </summary>
        internal static string WhiteLabelEventOverride {
            get {
                return ResourceManager.GetString("WhiteLabelEventOverride", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Override brand settings for specific events. When enabled, the event will use its own logo, colors, fonts and etc.
        /// </summary>
        internal static string WhiteLabelEventOverrideDesc {
            get {
                return ResourceManager.GetString("WhiteLabelEventOverrideDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White Labeling.
        /// </summary>
        internal static string WhiteLabeling {
            get {
                return ResourceManager.GetString("WhiteLabeling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Let’s make this event your own. Start by uploading a logo and setting your brand UI colors. Guests will experience your custom-branded domain.
        /// </summary>
        internal static string WhiteLabelingDescription {
            get {
                return ResourceManager.GetString("WhiteLabelingDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White Label Settings.
        /// </summary>
        internal static string WhiteLabelSettings {
            get {
                return ResourceManager.GetString("WhiteLabelSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade your plan to unlock Brand Kit customization options.
        /// </summary>
        internal static string WhiteLabelUltimateRequired {
            get {
                return ResourceManager.GetString("WhiteLabelUltimateRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Brand Kit Features with Ultimate Plan.
        /// </summary>
        internal static string WhiteLabelUltimateRequiredSub {
            get {
                return ResourceManager.GetString("WhiteLabelUltimateRequiredSub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        internal static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width (px).
        /// </summary>
        internal static string WidthPx {
            get {
                return ResourceManager.GetString("WidthPx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Will be skipped.
        /// </summary>
        internal static string WillBeSkipped {
            get {
                return ResourceManager.GetString("WillBeSkipped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Will be swapped with selected background.
        /// </summary>
        internal static string WillBeSwapped {
            get {
                return ResourceManager.GetString("WillBeSwapped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No AI.
        /// </summary>
        internal static string WithoutAI {
            get {
                return ResourceManager.GetString("WithoutAI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Write a prompt….
        /// </summary>
        internal static string WriteAPrompt {
            get {
                return ResourceManager.GetString("WriteAPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to year.
        /// </summary>
        internal static string year {
            get {
                return ResourceManager.GetString("year", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yellow.
        /// </summary>
        internal static string Yellow {
            get {
                return ResourceManager.GetString("Yellow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The welcome screen prepares every guest to experience your content.
        /// </summary>
        internal static string YouAreAllSet {
            get {
                return ResourceManager.GetString("YouAreAllSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library must be accessed using internet connection.
        /// </summary>
        internal static string YouCanReadFromLibraryLater {
            get {
                return ResourceManager.GetString("YouCanReadFromLibraryLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your Collections.
        /// </summary>
        internal static string YourCollections {
            get {
                return ResourceManager.GetString("YourCollections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group your designs together to organize your library and send your selected designs to the app. You can divide it into subcategories for your use case (e.g. promo codes, prizes, signatures)..
        /// </summary>
        internal static string YourCollectionsDesc {
            get {
                return ResourceManager.GetString("YourCollectionsDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your Current Plan.
        /// </summary>
        internal static string YourCurrentPlan {
            get {
                return ResourceManager.GetString("YourCurrentPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your Domain Address.
        /// </summary>
        internal static string YourDomainAddress {
            get {
                return ResourceManager.GetString("YourDomainAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your event will be hosted on this domain.
        /// </summary>
        internal static string YourDomainAddressDesc {
            get {
                return ResourceManager.GetString("YourDomainAddressDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom in.
        /// </summary>
        internal static string ZoomIn {
            get {
                return ResourceManager.GetString("ZoomIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom out.
        /// </summary>
        internal static string ZoomOut {
            get {
                return ResourceManager.GetString("ZoomOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zoom to selection.
        /// </summary>
        internal static string ZoomToSelection {
            get {
                return ResourceManager.GetString("ZoomToSelection", resourceCulture);
            }
        }
    }
}
