namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Localization {
    internal partial class SettingsResource {
        
        internal static string SecureKeyBottomText {
            get {
                return ResourceManager.GetString("SecureKeyBottomText", resourceCulture);
            }
        }
        
        internal static string SecureKeyPlaceholder {
            get {
                return ResourceManager.GetString("SecureKeyPlaceholder", resourceCulture);
            }
        }
        
        internal static string SelectAIEffect {
            get {
                return ResourceManager.GetString("SelectAIEffect", resourceCulture);
            }
        }
        
        internal static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        internal static string SelectAnEvent {
            get {
                return ResourceManager.GetString("SelectAnEvent", resourceCulture);
            }
        }
        
        internal static string SelectBackgroundImage {
            get {
                return ResourceManager.GetString("SelectBackgroundImage", resourceCulture);
            }
        }
        
        internal static string SelectCombineImage {
            get {
                return ResourceManager.GetString("SelectCombineImage", resourceCulture);
            }
        }
        
        internal static string SelectCoverImage {
            get {
                return ResourceManager.GetString("SelectCoverImage", resourceCulture);
            }
        }
        
        internal static string SelectDirectory {
            get {
                return ResourceManager.GetString("SelectDirectory", resourceCulture);
            }
        }
        
        internal static string SelectEffect {
            get {
                return ResourceManager.GetString("SelectEffect", resourceCulture);
            }
        }
        
        internal static string SelectEffectDesc {
            get {
                return ResourceManager.GetString("SelectEffectDesc", resourceCulture);
            }
        }
        
        internal static string SelectEventToCopy {
            get {
                return ResourceManager.GetString("SelectEventToCopy", resourceCulture);
            }
        }
        
        internal static string SelectEventTypeStep {
            get {
                return ResourceManager.GetString("SelectEventTypeStep", resourceCulture);
            }
        }
        
        internal static string SelectEventViewDetails {
            get {
                return ResourceManager.GetString("SelectEventViewDetails", resourceCulture);
            }
        }
        
        internal static string SelectFaceSwap {
            get {
                return ResourceManager.GetString("SelectFaceSwap", resourceCulture);
            }
        }
        
        internal static string SelectGuideVoice {
            get {
                return ResourceManager.GetString("SelectGuideVoice", resourceCulture);
            }
        }
        
        internal static string SelectGuideVoiceDescription {
            get {
                return ResourceManager.GetString("SelectGuideVoiceDescription", resourceCulture);
            }
        }
        
        internal static string SelectImageFile {
            get {
                return ResourceManager.GetString("SelectImageFile", resourceCulture);
            }
        }
        
        internal static string SelectLeadFormTiming {
            get {
                return ResourceManager.GetString("SelectLeadFormTiming", resourceCulture);
            }
        }
        
        internal static string SelectSMSProviderPlaceholder {
            get {
                return ResourceManager.GetString("SelectSMSProviderPlaceholder", resourceCulture);
            }
        }
        
        internal static string SelectTemplate {
            get {
                return ResourceManager.GetString("SelectTemplate", resourceCulture);
            }
        }
        
        internal static string SelectWhatsAppProviderPlaceholder {
            get {
                return ResourceManager.GetString("SelectWhatsAppProviderPlaceholder", resourceCulture);
            }
        }
        
        internal static string SelectYourOption {
            get {
                return ResourceManager.GetString("SelectYourOption", resourceCulture);
            }
        }
        
        internal static string SelectYourOptionDesc {
            get {
                return ResourceManager.GetString("SelectYourOptionDesc", resourceCulture);
            }
        }
        
        internal static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        internal static string SendEmail {
            get {
                return ResourceManager.GetString("SendEmail", resourceCulture);
            }
        }
        
        internal static string SenderEmailAddressPlaceholder {
            get {
                return ResourceManager.GetString("SenderEmailAddressPlaceholder", resourceCulture);
            }
        }
        
        internal static string SenderName {
            get {
                return ResourceManager.GetString("SenderName", resourceCulture);
            }
        }
        
        internal static string SenderNamePlaceholder {
            get {
                return ResourceManager.GetString("SenderNamePlaceholder", resourceCulture);
            }
        }
        
        internal static string SenderPhoneNumber {
            get {
                return ResourceManager.GetString("SenderPhoneNumber", resourceCulture);
            }
        }
        
        internal static string SendTestMail {
            get {
                return ResourceManager.GetString("SendTestMail", resourceCulture);
            }
        }
        
        internal static string SendTestSMS {
            get {
                return ResourceManager.GetString("SendTestSMS", resourceCulture);
            }
        }
        
        internal static string SendTestWhatsApp {
            get {
                return ResourceManager.GetString("SendTestWhatsApp", resourceCulture);
            }
        }
        
        internal static string ServiceUnavailable {
            get {
                return ResourceManager.GetString("ServiceUnavailable", resourceCulture);
            }
        }
        
        internal static string Session {
            get {
                return ResourceManager.GetString("Session", resourceCulture);
            }
        }
        
        internal static string SessionButton {
            get {
                return ResourceManager.GetString("SessionButton", resourceCulture);
            }
        }
        
        internal static string SessionButtons {
            get {
                return ResourceManager.GetString("SessionButtons", resourceCulture);
            }
        }
        
        internal static string SessionButtonsDesc {
            get {
                return ResourceManager.GetString("SessionButtonsDesc", resourceCulture);
            }
        }
        
        internal static string SessionNotFound {
            get {
                return ResourceManager.GetString("SessionNotFound", resourceCulture);
            }
        }
        
        internal static string SessionOptionsDesc {
            get {
                return ResourceManager.GetString("SessionOptionsDesc", resourceCulture);
            }
        }
        
        internal static string SessionOptionsTitle {
            get {
                return ResourceManager.GetString("SessionOptionsTitle", resourceCulture);
            }
        }
        
        internal static string SessionSubtitle {
            get {
                return ResourceManager.GetString("SessionSubtitle", resourceCulture);
            }
        }
        
        internal static string SessionTimeout {
            get {
                return ResourceManager.GetString("SessionTimeout", resourceCulture);
            }
        }
        
        internal static string SessionTimeoutDesc {
            get {
                return ResourceManager.GetString("SessionTimeoutDesc", resourceCulture);
            }
        }
        
        internal static string SessionTimeoutTitle {
            get {
                return ResourceManager.GetString("SessionTimeoutTitle", resourceCulture);
            }
        }
        
        internal static string SessionTriggers {
            get {
                return ResourceManager.GetString("SessionTriggers", resourceCulture);
            }
        }
        
        internal static string SessionTriggersDesc {
            get {
                return ResourceManager.GetString("SessionTriggersDesc", resourceCulture);
            }
        }
        
        internal static string SetAsActiveEvent {
            get {
                return ResourceManager.GetString("SetAsActiveEvent", resourceCulture);
            }
        }
        
        internal static string SetAsDefault {
            get {
                return ResourceManager.GetString("SetAsDefault", resourceCulture);
            }
        }
        
        internal static string SetSettingsWithAi {
            get {
                return ResourceManager.GetString("SetSettingsWithAi", resourceCulture);
            }
        }
        
        internal static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        internal static string SettingsSource {
            get {
                return ResourceManager.GetString("SettingsSource", resourceCulture);
            }
        }
        
        internal static string SetupDocumentation {
            get {
                return ResourceManager.GetString("SetupDocumentation", resourceCulture);
            }
        }
        
        internal static string SetYourOwn {
            get {
                return ResourceManager.GetString("SetYourOwn", resourceCulture);
            }
        }
        
        internal static string Shadow {
            get {
                return ResourceManager.GetString("Shadow", resourceCulture);
            }
        }
        
        internal static string Shape {
            get {
                return ResourceManager.GetString("Shape", resourceCulture);
            }
        }
        
        internal static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }
        
        internal static string Shared {
            get {
                return ResourceManager.GetString("Shared", resourceCulture);
            }
        }
        
        internal static string ShareDesc {
            get {
                return ResourceManager.GetString("ShareDesc", resourceCulture);
            }
        }
        
        internal static string ShareEvent {
            get {
                return ResourceManager.GetString("ShareEvent", resourceCulture);
            }
        }
        
        internal static string ShareEventDesc {
            get {
                return ResourceManager.GetString("ShareEventDesc", resourceCulture);
            }
        }
        
        internal static string Shares {
            get {
                return ResourceManager.GetString("Shares", resourceCulture);
            }
        }
        
        internal static string SharingButtonsDesc {
            get {
                return ResourceManager.GetString("SharingButtonsDesc", resourceCulture);
            }
        }
        
        internal static string SharingButtonsTitle {
            get {
                return ResourceManager.GetString("SharingButtonsTitle", resourceCulture);
            }
        }
        
        internal static string SharingCustomBgDesc {
            get {
                return ResourceManager.GetString("SharingCustomBgDesc", resourceCulture);
            }
        }
        
        internal static string SharingDashboardIconDesc {
            get {
                return ResourceManager.GetString("SharingDashboardIconDesc", resourceCulture);
            }
        }
        
        internal static string SharingDesignTab {
            get {
                return ResourceManager.GetString("SharingDesignTab", resourceCulture);
            }
        }
        
        internal static string SharingEvent {
            get {
                return ResourceManager.GetString("SharingEvent", resourceCulture);
            }
        }
        
        internal static string SharingGalleryDesc {
            get {
                return ResourceManager.GetString("SharingGalleryDesc", resourceCulture);
            }
        }
        
        internal static string SharingLogoDesc {
            get {
                return ResourceManager.GetString("SharingLogoDesc", resourceCulture);
            }
        }
        
        internal static string SharingOptions {
            get {
                return ResourceManager.GetString("SharingOptions", resourceCulture);
            }
        }
        
        internal static string SharingOptionsDesc {
            get {
                return ResourceManager.GetString("SharingOptionsDesc", resourceCulture);
            }
        }
        
        internal static string SharingScreen {
            get {
                return ResourceManager.GetString("SharingScreen", resourceCulture);
            }
        }
        
        internal static string SharingScreenDesc {
            get {
                return ResourceManager.GetString("SharingScreenDesc", resourceCulture);
            }
        }
        
        internal static string SharingScreenDescTexts {
            get {
                return ResourceManager.GetString("SharingScreenDescTexts", resourceCulture);
            }
        }
        
        internal static string SharingScreenPreviewDesc {
            get {
                return ResourceManager.GetString("SharingScreenPreviewDesc", resourceCulture);
            }
        }
        
        internal static string SharingSettings {
            get {
                return ResourceManager.GetString("SharingSettings", resourceCulture);
            }
        }
        
        internal static string SharingSettingsDescription {
            get {
                return ResourceManager.GetString("SharingSettingsDescription", resourceCulture);
            }
        }
        
        internal static string ShootAgain {
            get {
                return ResourceManager.GetString("ShootAgain", resourceCulture);
            }
        }
        
        internal static string Shootphotos {
            get {
                return ResourceManager.GetString("Shootphotos", resourceCulture);
            }
        }
        
        internal static string Shortcuts {
            get {
                return ResourceManager.GetString("Shortcuts", resourceCulture);
            }
        }
        
        internal static string ShowButtonGalleryDesc {
            get {
                return ResourceManager.GetString("ShowButtonGalleryDesc", resourceCulture);
            }
        }
        
        internal static string ShowGuide {
            get {
                return ResourceManager.GetString("ShowGuide", resourceCulture);
            }
        }
        
        internal static string Showing {
            get {
                return ResourceManager.GetString("Showing", resourceCulture);
            }
        }
        
        internal static string ShowLabels {
            get {
                return ResourceManager.GetString("ShowLabels", resourceCulture);
            }
        }
        
        internal static string ShowPauseScreen {
            get {
                return ResourceManager.GetString("ShowPauseScreen", resourceCulture);
            }
        }
        
        internal static string ShowPauseScreenDesc {
            get {
                return ResourceManager.GetString("ShowPauseScreenDesc", resourceCulture);
            }
        }
        
        internal static string ShowSettingsGuide {
            get {
                return ResourceManager.GetString("ShowSettingsGuide", resourceCulture);
            }
        }
        
        internal static string Shutter {
            get {
                return ResourceManager.GetString("Shutter", resourceCulture);
            }
        }
        
        internal static string Signature {
            get {
                return ResourceManager.GetString("Signature", resourceCulture);
            }
        }
        
        internal static string SignInWithGoogle {
            get {
                return ResourceManager.GetString("SignInWithGoogle", resourceCulture);
            }
        }
        
        internal static string SignInWithMicrosoft {
            get {
                return ResourceManager.GetString("SignInWithMicrosoft", resourceCulture);
            }
        }
        
        internal static string SingleFlow {
            get {
                return ResourceManager.GetString("SingleFlow", resourceCulture);
            }
        }
        
        internal static string SingleFlowDesc {
            get {
                return ResourceManager.GetString("SingleFlowDesc", resourceCulture);
            }
        }
        
        internal static string Size {
            get {
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }
        
        internal static string Skip {
            get {
                return ResourceManager.GetString("Skip", resourceCulture);
            }
        }
        
        internal static string Small {
            get {
                return ResourceManager.GetString("Small", resourceCulture);
            }
        }
        
        internal static string SMS {
            get {
                return ResourceManager.GetString("SMS", resourceCulture);
            }
        }
        
        internal static string SMSMessagePlaceholder {
            get {
                return ResourceManager.GetString("SMSMessagePlaceholder", resourceCulture);
            }
        }
        
        internal static string SMSProvider {
            get {
                return ResourceManager.GetString("SMSProvider", resourceCulture);
            }
        }
        
        internal static string SMSProviderSubtitle {
            get {
                return ResourceManager.GetString("SMSProviderSubtitle", resourceCulture);
            }
        }
        
        internal static string SmsSendTitle {
            get {
                return ResourceManager.GetString("SmsSendTitle", resourceCulture);
            }
        }
        
        internal static string SMSSharing {
            get {
                return ResourceManager.GetString("SMSSharing", resourceCulture);
            }
        }
        
        internal static string SMSSubtitle {
            get {
                return ResourceManager.GetString("SMSSubtitle", resourceCulture);
            }
        }
        
        internal static string SmsSwitchDesc {
            get {
                return ResourceManager.GetString("SmsSwitchDesc", resourceCulture);
            }
        }
        
        internal static string SmtpServer {
            get {
                return ResourceManager.GetString("SmtpServer", resourceCulture);
            }
        }
        
        internal static string SmtpUsername {
            get {
                return ResourceManager.GetString("SmtpUsername", resourceCulture);
            }
        }
        
        internal static string SmtpUsernameHelper {
            get {
                return ResourceManager.GetString("SmtpUsernameHelper", resourceCulture);
            }
        }
        
        internal static string SmtpUsernamePlaceholder {
            get {
                return ResourceManager.GetString("SmtpUsernamePlaceholder", resourceCulture);
            }
        }
        
        internal static string Snowy {
            get {
                return ResourceManager.GetString("Snowy", resourceCulture);
            }
        }
        
        internal static string SocketException {
            get {
                return ResourceManager.GetString("SocketException", resourceCulture);
            }
        }
        
        internal static string Solid {
            get {
                return ResourceManager.GetString("Solid", resourceCulture);
            }
        }
        
        internal static string SoonBadge {
            get {
                return ResourceManager.GetString("SoonBadge", resourceCulture);
            }
        }
        
        internal static string SpaceAndSKeyStartsSession {
            get {
                return ResourceManager.GetString("SpaceAndSKeyStartsSession", resourceCulture);
            }
        }
        
        internal static string SpaceSKeyTriggerDesc {
            get {
                return ResourceManager.GetString("SpaceSKeyTriggerDesc", resourceCulture);
            }
        }
        
        internal static string SpaceSKeyTriggerLabel {
            get {
                return ResourceManager.GetString("SpaceSKeyTriggerLabel", resourceCulture);
            }
        }
        
        internal static string Sports {
            get {
                return ResourceManager.GetString("Sports", resourceCulture);
            }
        }
        
        internal static string Square {
            get {
                return ResourceManager.GetString("Square", resourceCulture);
            }
        }
        
        internal static string SslAlternativeTxt {
            get {
                return ResourceManager.GetString("SslAlternativeTxt", resourceCulture);
            }
        }
        
        internal static string SslDelegationDesc {
            get {
                return ResourceManager.GetString("SslDelegationDesc", resourceCulture);
            }
        }
        
        internal static string SslRecommended {
            get {
                return ResourceManager.GetString("SslRecommended", resourceCulture);
            }
        }
        
        internal static string SslTxtFallbackDesc {
            get {
                return ResourceManager.GetString("SslTxtFallbackDesc", resourceCulture);
            }
        }
        
        internal static string Star {
            get {
                return ResourceManager.GetString("Star", resourceCulture);
            }
        }
        
        internal static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        internal static string StartEvent {
            get {
                return ResourceManager.GetString("StartEvent", resourceCulture);
            }
        }
        
        internal static string StartTimeOffset {
            get {
                return ResourceManager.GetString("StartTimeOffset", resourceCulture);
            }
        }
        
        internal static string Stats {
            get {
                return ResourceManager.GetString("Stats", resourceCulture);
            }
        }
        
        internal static string StopAndCreateNew {
            get {
                return ResourceManager.GetString("StopAndCreateNew", resourceCulture);
            }
        }
        
        internal static string StopBtn {
            get {
                return ResourceManager.GetString("StopBtn", resourceCulture);
            }
        }
        
        internal static string StopRecording {
            get {
                return ResourceManager.GetString("StopRecording", resourceCulture);
            }
        }
        
        internal static string Stormy {
            get {
                return ResourceManager.GetString("Stormy", resourceCulture);
            }
        }
        
        internal static string Story {
            get {
                return ResourceManager.GetString("Story", resourceCulture);
            }
        }
        
        internal static string Stretch {
            get {
                return ResourceManager.GetString("Stretch", resourceCulture);
            }
        }
        
        internal static string StripeConnectError_InvalidAuthorizationCode {
            get {
                return ResourceManager.GetString("StripeConnectError_InvalidAuthorizationCode", resourceCulture);
            }
        }
        
        internal static string StripeConnectError_Network {
            get {
                return ResourceManager.GetString("StripeConnectError_Network", resourceCulture);
            }
        }
        
        internal static string StripeConnectError_TestLiveModeMismatch {
            get {
                return ResourceManager.GetString("StripeConnectError_TestLiveModeMismatch", resourceCulture);
            }
        }
        
        internal static string StripeConnectError_Unknown {
            get {
                return ResourceManager.GetString("StripeConnectError_Unknown", resourceCulture);
            }
        }
        
        internal static string Stroke {
            get {
                return ResourceManager.GetString("Stroke", resourceCulture);
            }
        }
        
        internal static string StrokeColor {
            get {
                return ResourceManager.GetString("StrokeColor", resourceCulture);
            }
        }
        
        internal static string Studio {
            get {
                return ResourceManager.GetString("Studio", resourceCulture);
            }
        }
        
        internal static string StyleLabel {
            get {
                return ResourceManager.GetString("StyleLabel", resourceCulture);
            }
        }
        
        internal static string Stylized {
            get {
                return ResourceManager.GetString("Stylized", resourceCulture);
            }
        }
        
        internal static string SubjectLine {
            get {
                return ResourceManager.GetString("SubjectLine", resourceCulture);
            }
        }
        
        internal static string Submit {
            get {
                return ResourceManager.GetString("Submit", resourceCulture);
            }
        }
        
        internal static string SubscribeNow {
            get {
                return ResourceManager.GetString("SubscribeNow", resourceCulture);
            }
        }
        
        internal static string SubscribeNowDiscount {
            get {
                return ResourceManager.GetString("SubscribeNowDiscount", resourceCulture);
            }
        }
        
        internal static string SubscriptionLabel {
            get {
                return ResourceManager.GetString("SubscriptionLabel", resourceCulture);
            }
        }
        
        internal static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        internal static string SuccessInstruction {
            get {
                return ResourceManager.GetString("SuccessInstruction", resourceCulture);
            }
        }
        
        internal static string SuccessInstructionDesc {
            get {
                return ResourceManager.GetString("SuccessInstructionDesc", resourceCulture);
            }
        }
        
        internal static string SuccessSubtitle {
            get {
                return ResourceManager.GetString("SuccessSubtitle", resourceCulture);
            }
        }
        
        internal static string SuccessSubtitleDesc {
            get {
                return ResourceManager.GetString("SuccessSubtitleDesc", resourceCulture);
            }
        }
        
        internal static string SuccessTitle {
            get {
                return ResourceManager.GetString("SuccessTitle", resourceCulture);
            }
        }
        
        internal static string Sunny {
            get {
                return ResourceManager.GetString("Sunny", resourceCulture);
            }
        }
        
        internal static string SunsetGlow {
            get {
                return ResourceManager.GetString("SunsetGlow", resourceCulture);
            }
        }
        
        internal static string SurpriseEffect {
            get {
                return ResourceManager.GetString("SurpriseEffect", resourceCulture);
            }
        }
        
        internal static string SurpriseEffectDesc {
            get {
                return ResourceManager.GetString("SurpriseEffectDesc", resourceCulture);
            }
        }
        
        internal static string SurpriseEffectSwitchDesc {
            get {
                return ResourceManager.GetString("SurpriseEffectSwitchDesc", resourceCulture);
            }
        }
        
        internal static string SurveyFormDesc {
            get {
                return ResourceManager.GetString("SurveyFormDesc", resourceCulture);
            }
        }
        
        internal static string SurveyFormLabel {
            get {
                return ResourceManager.GetString("SurveyFormLabel", resourceCulture);
            }
        }
        
        internal static string SurveyFormPlaceholder {
            get {
                return ResourceManager.GetString("SurveyFormPlaceholder", resourceCulture);
            }
        }
        
        internal static string SurveyGuestExperienceSubtitle {
            get {
                return ResourceManager.GetString("SurveyGuestExperienceSubtitle", resourceCulture);
            }
        }
        
        internal static string SurveyOptionDefaultFormat {
            get {
                return ResourceManager.GetString("SurveyOptionDefaultFormat", resourceCulture);
            }
        }
        
        internal static string SurveyOptionEventListing {
            get {
                return ResourceManager.GetString("SurveyOptionEventListing", resourceCulture);
            }
        }
        
        internal static string SurveyOptionFriend {
            get {
                return ResourceManager.GetString("SurveyOptionFriend", resourceCulture);
            }
        }
        
        internal static string SurveyOptionOther {
            get {
                return ResourceManager.GetString("SurveyOptionOther", resourceCulture);
            }
        }
        
        internal static string SurveyOptionSocialMedia {
            get {
                return ResourceManager.GetString("SurveyOptionSocialMedia", resourceCulture);
            }
        }
        
        internal static string SurveyOptionWebsite {
            get {
                return ResourceManager.GetString("SurveyOptionWebsite", resourceCulture);
            }
        }
        
        internal static string SurveyRatingAiEffects {
            get {
                return ResourceManager.GetString("SurveyRatingAiEffects", resourceCulture);
            }
        }
        
        internal static string SurveyRatingFunFactor {
            get {
                return ResourceManager.GetString("SurveyRatingFunFactor", resourceCulture);
            }
        }
        
        internal static string SurveyRatingPhotoQuality {
            get {
                return ResourceManager.GetString("SurveyRatingPhotoQuality", resourceCulture);
            }
        }
        
        internal static string SurveyRatingSpeed {
            get {
                return ResourceManager.GetString("SurveyRatingSpeed", resourceCulture);
            }
        }
        
        internal static string SurveySelectOptionRequired {
            get {
                return ResourceManager.GetString("SurveySelectOptionRequired", resourceCulture);
            }
        }
        
        internal static string SurveySubtitleDesc {
            get {
                return ResourceManager.GetString("SurveySubtitleDesc", resourceCulture);
            }
        }
        
        internal static string SurveySubtitleLabel {
            get {
                return ResourceManager.GetString("SurveySubtitleLabel", resourceCulture);
            }
        }
        
        internal static string SurveySubtitlePlaceholder {
            get {
                return ResourceManager.GetString("SurveySubtitlePlaceholder", resourceCulture);
            }
        }
        
        internal static string SurveyTab {
            get {
                return ResourceManager.GetString("SurveyTab", resourceCulture);
            }
        }
        
        internal static string SurveyTitleDesc {
            get {
                return ResourceManager.GetString("SurveyTitleDesc", resourceCulture);
            }
        }
        
        internal static string SurveyTitleLabel {
            get {
                return ResourceManager.GetString("SurveyTitleLabel", resourceCulture);
            }
        }
        
        internal static string SyncChangesWhileRunning {
            get {
                return ResourceManager.GetString("SyncChangesWhileRunning", resourceCulture);
            }
        }
        
        internal static string SyncChangesWhileRunningDesc {
            get {
                return ResourceManager.GetString("SyncChangesWhileRunningDesc", resourceCulture);
            }
        }
        
        internal static string SyncCloudEvents {
            get {
                return ResourceManager.GetString("SyncCloudEvents", resourceCulture);
            }
        }
        
        internal static string SyncCloudEventsDesc {
            get {
                return ResourceManager.GetString("SyncCloudEventsDesc", resourceCulture);
            }
        }
        
        internal static string SystemDefault {
            get {
                return ResourceManager.GetString("SystemDefault", resourceCulture);
            }
        }
        
        internal static string TabComingSoon {
            get {
                return ResourceManager.GetString("TabComingSoon", resourceCulture);
            }
        }
        
        internal static string TabImplementationNote {
            get {
                return ResourceManager.GetString("TabImplementationNote", resourceCulture);
            }
        }
        
        internal static string TakeATestShot {
            get {
                return ResourceManager.GetString("TakeATestShot", resourceCulture);
            }
        }
        
        internal static string TakePhoto {
            get {
                return ResourceManager.GetString("TakePhoto", resourceCulture);
            }
        }
        
        internal static string Technology {
            get {
                return ResourceManager.GetString("Technology", resourceCulture);
            }
        }
        
        internal static string TempHand {
            get {
                return ResourceManager.GetString("TempHand", resourceCulture);
            }
        }
        
        internal static string Templates {
            get {
                return ResourceManager.GetString("Templates", resourceCulture);
            }
        }
        
        internal static string TemplatesDescription {
            get {
                return ResourceManager.GetString("TemplatesDescription", resourceCulture);
            }
        }
        
        internal static string TemplateType {
            get {
                return ResourceManager.GetString("TemplateType", resourceCulture);
            }
        }
        
        internal static string TestCredit1 {
            get {
                return ResourceManager.GetString("TestCredit1", resourceCulture);
            }
        }
        
        internal static string TestCredit2 {
            get {
                return ResourceManager.GetString("TestCredit2", resourceCulture);
            }
        }
        
        internal static string TestEffect {
            get {
                return ResourceManager.GetString("TestEffect", resourceCulture);
            }
        }
        
        internal static string TestEmailAddressPlaceholder {
            get {
                return ResourceManager.GetString("TestEmailAddressPlaceholder", resourceCulture);
            }
        }
        
        internal static string TestEmailSent {
            get {
                return ResourceManager.GetString("TestEmailSent", resourceCulture);
            }
        }
        
        internal static string Testing {
            get {
                return ResourceManager.GetString("Testing", resourceCulture);
            }
        }
        
        internal static string TestMail {
            get {
                return ResourceManager.GetString("TestMail", resourceCulture);
            }
        }
        
        internal static string TestMode {
            get {
                return ResourceManager.GetString("TestMode", resourceCulture);
            }
        }
        
        internal static string TestModeSubtitle {
            get {
                return ResourceManager.GetString("TestModeSubtitle", resourceCulture);
            }
        }
        
        internal static string TestPhoneNumberPlaceholder {
            get {
                return ResourceManager.GetString("TestPhoneNumberPlaceholder", resourceCulture);
            }
        }
        
        internal static string TestReader {
            get {
                return ResourceManager.GetString("TestReader", resourceCulture);
            }
        }
        
        internal static string TestShotTimeout {
            get {
                return ResourceManager.GetString("TestShotTimeout", resourceCulture);
            }
        }
        
        internal static string TestSMS {
            get {
                return ResourceManager.GetString("TestSMS", resourceCulture);
            }
        }
        
        internal static string TestSmsFailed {
            get {
                return ResourceManager.GetString("TestSmsFailed", resourceCulture);
            }
        }
        
        internal static string TestSmsSent {
            get {
                return ResourceManager.GetString("TestSmsSent", resourceCulture);
            }
        }
        
        internal static string TestZoomInMovement {
            get {
                return ResourceManager.GetString("TestZoomInMovement", resourceCulture);
            }
        }
        
        internal static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        internal static string TextInputField {
            get {
                return ResourceManager.GetString("TextInputField", resourceCulture);
            }
        }
        
        internal static string TextMessage {
            get {
                return ResourceManager.GetString("TextMessage", resourceCulture);
            }
        }
        
        internal static string TextMessageSubtitle {
            get {
                return ResourceManager.GetString("TextMessageSubtitle", resourceCulture);
            }
        }
        
        internal static string TextsTab {
            get {
                return ResourceManager.GetString("TextsTab", resourceCulture);
            }
        }
        
        internal static string ThankYou {
            get {
                return ResourceManager.GetString("ThankYou", resourceCulture);
            }
        }
        
        internal static string ThankYouDesc {
            get {
                return ResourceManager.GetString("ThankYouDesc", resourceCulture);
            }
        }
        
        internal static string ThemeDarkMode {
            get {
                return ResourceManager.GetString("ThemeDarkMode", resourceCulture);
            }
        }
        
        internal static string ThemeMinimalLight {
            get {
                return ResourceManager.GetString("ThemeMinimalLight", resourceCulture);
            }
        }
        
        internal static string ThemeOceanBreeze {
            get {
                return ResourceManager.GetString("ThemeOceanBreeze", resourceCulture);
            }
        }
        
        internal static string ThemePurpleDream {
            get {
                return ResourceManager.GetString("ThemePurpleDream", resourceCulture);
            }
        }
        
        internal static string ThemeSunsetGlow {
            get {
                return ResourceManager.GetString("ThemeSunsetGlow", resourceCulture);
            }
        }
        
        internal static string ThreeQuarterBody {
            get {
                return ResourceManager.GetString("ThreeQuarterBody", resourceCulture);
            }
        }
        
        internal static string Threshold {
            get {
                return ResourceManager.GetString("Threshold", resourceCulture);
            }
        }
        
        internal static string TimeInSeconds {
            get {
                return ResourceManager.GetString("TimeInSeconds", resourceCulture);
            }
        }
        
        internal static string TimeInSecondsDesc {
            get {
                return ResourceManager.GetString("TimeInSecondsDesc", resourceCulture);
            }
        }
        
        internal static string TimeInSecondsPlaceholder {
            get {
                return ResourceManager.GetString("TimeInSecondsPlaceholder", resourceCulture);
            }
        }
        
        internal static string Timer {
            get {
                return ResourceManager.GetString("Timer", resourceCulture);
            }
        }
        
        internal static string TimeUpgrade {
            get {
                return ResourceManager.GetString("TimeUpgrade", resourceCulture);
            }
        }
        
        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        internal static string ToggleGrid {
            get {
                return ResourceManager.GetString("ToggleGrid", resourceCulture);
            }
        }
        
        internal static string Tools {
            get {
                return ResourceManager.GetString("Tools", resourceCulture);
            }
        }
        
        internal static string Top {
            get {
                return ResourceManager.GetString("Top", resourceCulture);
            }
        }
        
        internal static string TopCenter {
            get {
                return ResourceManager.GetString("TopCenter", resourceCulture);
            }
        }
        
        internal static string TopLeft {
            get {
                return ResourceManager.GetString("TopLeft", resourceCulture);
            }
        }
        
        internal static string TopPosition {
            get {
                return ResourceManager.GetString("TopPosition", resourceCulture);
            }
        }
        
        internal static string TopRight {
            get {
                return ResourceManager.GetString("TopRight", resourceCulture);
            }
        }
        
        internal static string TouchStartsSession {
            get {
                return ResourceManager.GetString("TouchStartsSession", resourceCulture);
            }
        }
        
        internal static string TouchToStart {
            get {
                return ResourceManager.GetString("TouchToStart", resourceCulture);
            }
        }
        
        internal static string TouchToStartDesc {
            get {
                return ResourceManager.GetString("TouchToStartDesc", resourceCulture);
            }
        }
    }
}
