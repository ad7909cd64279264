namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Localization {
    internal partial class SettingsResource {
        
        internal static string ChooseFromEvents {
            get {
                return ResourceManager.GetString("ChooseFromEvents", resourceCulture);
            }
        }
        
        internal static string ChooseFromEventsHelper {
            get {
                return ResourceManager.GetString("ChooseFromEventsHelper", resourceCulture);
            }
        }
        
        internal static string Circle {
            get {
                return ResourceManager.GetString("Circle", resourceCulture);
            }
        }
        
        internal static string CitizenCY {
            get {
                return ResourceManager.GetString("CitizenCY", resourceCulture);
            }
        }
        
        internal static string City {
            get {
                return ResourceManager.GetString("City", resourceCulture);
            }
        }
        
        internal static string ClassicBooth {
            get {
                return ResourceManager.GetString("ClassicBooth", resourceCulture);
            }
        }
        
        internal static string ClassicBoothDesc {
            get {
                return ResourceManager.GetString("ClassicBoothDesc", resourceCulture);
            }
        }
        
        internal static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        internal static string ClearBackground {
            get {
                return ResourceManager.GetString("ClearBackground", resourceCulture);
            }
        }
        
        internal static string ClearError {
            get {
                return ResourceManager.GetString("ClearError", resourceCulture);
            }
        }
        
        internal static string ClickToChangeCover {
            get {
                return ResourceManager.GetString("ClickToChangeCover", resourceCulture);
            }
        }
        
        internal static string ClickToRename {
            get {
                return ResourceManager.GetString("ClickToRename", resourceCulture);
            }
        }
        
        internal static string ClientLanguage {
            get {
                return ResourceManager.GetString("ClientLanguage", resourceCulture);
            }
        }
        
        internal static string ClientLanguageDesc {
            get {
                return ResourceManager.GetString("ClientLanguageDesc", resourceCulture);
            }
        }
        
        internal static string CloneAndCustomize {
            get {
                return ResourceManager.GetString("CloneAndCustomize", resourceCulture);
            }
        }
        
        internal static string CloneAndCustomizeDesc {
            get {
                return ResourceManager.GetString("CloneAndCustomizeDesc", resourceCulture);
            }
        }
        
        internal static string CloneAndEdit {
            get {
                return ResourceManager.GetString("CloneAndEdit", resourceCulture);
            }
        }
        
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        internal static string CloseGuidePanel {
            get {
                return ResourceManager.GetString("CloseGuidePanel", resourceCulture);
            }
        }
        
        internal static string CloudArchiveFunctionality {
            get {
                return ResourceManager.GetString("CloudArchiveFunctionality", resourceCulture);
            }
        }
        
        internal static string CloudEvent {
            get {
                return ResourceManager.GetString("CloudEvent", resourceCulture);
            }
        }
        
        internal static string CloudSynced {
            get {
                return ResourceManager.GetString("CloudSynced", resourceCulture);
            }
        }
        
        internal static string Cloudy {
            get {
                return ResourceManager.GetString("Cloudy", resourceCulture);
            }
        }
        
        internal static string CollapseGuidePanel {
            get {
                return ResourceManager.GetString("CollapseGuidePanel", resourceCulture);
            }
        }
        
        internal static string Collected {
            get {
                return ResourceManager.GetString("Collected", resourceCulture);
            }
        }
        
        internal static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }
        
        internal static string Colors {
            get {
                return ResourceManager.GetString("Colors", resourceCulture);
            }
        }
        
        internal static string ColorsDesc {
            get {
                return ResourceManager.GetString("ColorsDesc", resourceCulture);
            }
        }
        
        internal static string ColorsDescLine2 {
            get {
                return ResourceManager.GetString("ColorsDescLine2", resourceCulture);
            }
        }
        
        internal static string ColorsDescLine3 {
            get {
                return ResourceManager.GetString("ColorsDescLine3", resourceCulture);
            }
        }
        
        internal static string ColorTheme {
            get {
                return ResourceManager.GetString("ColorTheme", resourceCulture);
            }
        }
        
        internal static string CombineImage {
            get {
                return ResourceManager.GetString("CombineImage", resourceCulture);
            }
        }
        
        internal static string CombineImageDesc {
            get {
                return ResourceManager.GetString("CombineImageDesc", resourceCulture);
            }
        }
        
        internal static string CombineImages {
            get {
                return ResourceManager.GetString("CombineImages", resourceCulture);
            }
        }
        
        internal static string CombineImagesDesc {
            get {
                return ResourceManager.GetString("CombineImagesDesc", resourceCulture);
            }
        }
        
        internal static string CombineImagesEnableDesc {
            get {
                return ResourceManager.GetString("CombineImagesEnableDesc", resourceCulture);
            }
        }
        
        internal static string ComingSoon {
            get {
                return ResourceManager.GetString("ComingSoon", resourceCulture);
            }
        }
        
        internal static string CompanyInfo {
            get {
                return ResourceManager.GetString("CompanyInfo", resourceCulture);
            }
        }
        
        internal static string CompanyInfoPlaceholder {
            get {
                return ResourceManager.GetString("CompanyInfoPlaceholder", resourceCulture);
            }
        }
        
        internal static string CompanyName {
            get {
                return ResourceManager.GetString("CompanyName", resourceCulture);
            }
        }
        
        internal static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }
        
        internal static string CompleteGuideEventManagement {
            get {
                return ResourceManager.GetString("CompleteGuideEventManagement", resourceCulture);
            }
        }
        
        internal static string CompleteGuideForEventManagement {
            get {
                return ResourceManager.GetString("CompleteGuideForEventManagement", resourceCulture);
            }
        }
        
        internal static string ConfigurationComplete {
            get {
                return ResourceManager.GetString("ConfigurationComplete", resourceCulture);
            }
        }
        
        internal static string ConfigurationCompleteMessage {
            get {
                return ResourceManager.GetString("ConfigurationCompleteMessage", resourceCulture);
            }
        }
        
        internal static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        
        internal static string ConnectAndVerify {
            get {
                return ResourceManager.GetString("ConnectAndVerify", resourceCulture);
            }
        }
        
        internal static string Connected {
            get {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }
        
        internal static string Connecting {
            get {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }
        
        internal static string ConnectionMethod {
            get {
                return ResourceManager.GetString("ConnectionMethod", resourceCulture);
            }
        }
        
        internal static string ConnectionSettings {
            get {
                return ResourceManager.GetString("ConnectionSettings", resourceCulture);
            }
        }
        
        internal static string ConnectWithGoogle {
            get {
                return ResourceManager.GetString("ConnectWithGoogle", resourceCulture);
            }
        }
        
        internal static string ConnectWithOutlook {
            get {
                return ResourceManager.GetString("ConnectWithOutlook", resourceCulture);
            }
        }
        
        internal static string Contain {
            get {
                return ResourceManager.GetString("Contain", resourceCulture);
            }
        }
        
        internal static string Content {
            get {
                return ResourceManager.GetString("Content", resourceCulture);
            }
        }
        
        internal static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        internal static string ContinueSession {
            get {
                return ResourceManager.GetString("ContinueSession", resourceCulture);
            }
        }
        
        internal static string ContinueTrial {
            get {
                return ResourceManager.GetString("ContinueTrial", resourceCulture);
            }
        }
        
        internal static string ContinueTrialBasic {
            get {
                return ResourceManager.GetString("ContinueTrialBasic", resourceCulture);
            }
        }
        
        internal static string ContinueTrialPro {
            get {
                return ResourceManager.GetString("ContinueTrialPro", resourceCulture);
            }
        }
        
        internal static string ContinueTrialUltimate {
            get {
                return ResourceManager.GetString("ContinueTrialUltimate", resourceCulture);
            }
        }
        
        internal static string Copied {
            get {
                return ResourceManager.GetString("Copied", resourceCulture);
            }
        }
        
        internal static string Copy {
            get {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }
        
        internal static string CopyEventInfoText {
            get {
                return ResourceManager.GetString("CopyEventInfoText", resourceCulture);
            }
        }
        
        internal static string CopyFromAnEvent {
            get {
                return ResourceManager.GetString("CopyFromAnEvent", resourceCulture);
            }
        }
        
        internal static string CopyFromEvent {
            get {
                return ResourceManager.GetString("CopyFromEvent", resourceCulture);
            }
        }
        
        internal static string CopyHtml {
            get {
                return ResourceManager.GetString("CopyHtml", resourceCulture);
            }
        }
        
        internal static string CopyingSettingsFrom {
            get {
                return ResourceManager.GetString("CopyingSettingsFrom", resourceCulture);
            }
        }
        
        internal static string CopyPreviousEvent {
            get {
                return ResourceManager.GetString("CopyPreviousEvent", resourceCulture);
            }
        }
        
        internal static string CopyPreviousEventDesc {
            get {
                return ResourceManager.GetString("CopyPreviousEventDesc", resourceCulture);
            }
        }
        
        internal static string CopyrightText {
            get {
                return ResourceManager.GetString("CopyrightText", resourceCulture);
            }
        }
        
        internal static string CopyrightTextPlaceholder {
            get {
                return ResourceManager.GetString("CopyrightTextPlaceholder", resourceCulture);
            }
        }
        
        internal static string CopySettingsFromExisting {
            get {
                return ResourceManager.GetString("CopySettingsFromExisting", resourceCulture);
            }
        }
        
        internal static string CornerRadius {
            get {
                return ResourceManager.GetString("CornerRadius", resourceCulture);
            }
        }
        
        internal static string Countdown {
            get {
                return ResourceManager.GetString("Countdown", resourceCulture);
            }
        }
        
        internal static string CountDownColor {
            get {
                return ResourceManager.GetString("CountDownColor", resourceCulture);
            }
        }
        
        internal static string CountDownColorDesc {
            get {
                return ResourceManager.GetString("CountDownColorDesc", resourceCulture);
            }
        }
        
        internal static string CountdownDesc {
            get {
                return ResourceManager.GetString("CountdownDesc", resourceCulture);
            }
        }
        
        internal static string CountdownPositionDesc {
            get {
                return ResourceManager.GetString("CountdownPositionDesc", resourceCulture);
            }
        }
        
        internal static string CountdownTimer {
            get {
                return ResourceManager.GetString("CountdownTimer", resourceCulture);
            }
        }
        
        internal static string CountdownTimerDesc {
            get {
                return ResourceManager.GetString("CountdownTimerDesc", resourceCulture);
            }
        }
        
        internal static string CountdownTimerTitle {
            get {
                return ResourceManager.GetString("CountdownTimerTitle", resourceCulture);
            }
        }
        
        internal static string CountryCode {
            get {
                return ResourceManager.GetString("CountryCode", resourceCulture);
            }
        }
        
        internal static string CountryCodeBottomText {
            get {
                return ResourceManager.GetString("CountryCodeBottomText", resourceCulture);
            }
        }
        
        internal static string CountryCodePlaceholder {
            get {
                return ResourceManager.GetString("CountryCodePlaceholder", resourceCulture);
            }
        }
        
        internal static string Cover {
            get {
                return ResourceManager.GetString("Cover", resourceCulture);
            }
        }
        
        internal static string CoverImage {
            get {
                return ResourceManager.GetString("CoverImage", resourceCulture);
            }
        }
        
        internal static string CoverImageDesc {
            get {
                return ResourceManager.GetString("CoverImageDesc", resourceCulture);
            }
        }
        
        internal static string CoverImageHint {
            get {
                return ResourceManager.GetString("CoverImageHint", resourceCulture);
            }
        }
        
        internal static string CoverImageSet {
            get {
                return ResourceManager.GetString("CoverImageSet", resourceCulture);
            }
        }
        
        internal static string CoverMedia {
            get {
                return ResourceManager.GetString("CoverMedia", resourceCulture);
            }
        }
        
        internal static string CoverMediaDesc {
            get {
                return ResourceManager.GetString("CoverMediaDesc", resourceCulture);
            }
        }
        
        internal static string Create {
            get {
                return ResourceManager.GetString("Create", resourceCulture);
            }
        }
        
        internal static string CreateAnEvent {
            get {
                return ResourceManager.GetString("CreateAnEvent", resourceCulture);
            }
        }
        
        internal static string Created {
            get {
                return ResourceManager.GetString("Created", resourceCulture);
            }
        }
        
        internal static string CreateEvent {
            get {
                return ResourceManager.GetString("CreateEvent", resourceCulture);
            }
        }
        
        internal static string CreateEventBtn {
            get {
                return ResourceManager.GetString("CreateEventBtn", resourceCulture);
            }
        }
        
        internal static string CreateExport {
            get {
                return ResourceManager.GetString("CreateExport", resourceCulture);
            }
        }
        
        internal static string CreateExportPackage {
            get {
                return ResourceManager.GetString("CreateExportPackage", resourceCulture);
            }
        }
        
        internal static string CreateExportPackageDesc {
            get {
                return ResourceManager.GetString("CreateExportPackageDesc", resourceCulture);
            }
        }
        
        internal static string CreateFirstEvent {
            get {
                return ResourceManager.GetString("CreateFirstEvent", resourceCulture);
            }
        }
        
        internal static string CreateGallery {
            get {
                return ResourceManager.GetString("CreateGallery", resourceCulture);
            }
        }
        
        internal static string CreateNew {
            get {
                return ResourceManager.GetString("CreateNew", resourceCulture);
            }
        }
        
        internal static string CreateNewDesc {
            get {
                return ResourceManager.GetString("CreateNewDesc", resourceCulture);
            }
        }
        
        internal static string CreateNewEvent {
            get {
                return ResourceManager.GetString("CreateNewEvent", resourceCulture);
            }
        }
        
        internal static string CreateNewEventDesc {
            get {
                return ResourceManager.GetString("CreateNewEventDesc", resourceCulture);
            }
        }
        
        internal static string CreateNewEventModalDesc {
            get {
                return ResourceManager.GetString("CreateNewEventModalDesc", resourceCulture);
            }
        }
        
        internal static string CreateNewEventStartDesc {
            get {
                return ResourceManager.GetString("CreateNewEventStartDesc", resourceCulture);
            }
        }
        
        internal static string CreateNewGallery {
            get {
                return ResourceManager.GetString("CreateNewGallery", resourceCulture);
            }
        }
        
        internal static string CreateNewGalleryDesc {
            get {
                return ResourceManager.GetString("CreateNewGalleryDesc", resourceCulture);
            }
        }
        
        internal static string CreateNewTemp {
            get {
                return ResourceManager.GetString("CreateNewTemp", resourceCulture);
            }
        }
        
        internal static string CreateNewTempDesc {
            get {
                return ResourceManager.GetString("CreateNewTempDesc", resourceCulture);
            }
        }
        
        internal static string CreateVideo {
            get {
                return ResourceManager.GetString("CreateVideo", resourceCulture);
            }
        }
        
        internal static string CreateYourOwn {
            get {
                return ResourceManager.GetString("CreateYourOwn", resourceCulture);
            }
        }
        
        internal static string CreatingYourEvent {
            get {
                return ResourceManager.GetString("CreatingYourEvent", resourceCulture);
            }
        }
        
        internal static string CredentialsRequired {
            get {
                return ResourceManager.GetString("CredentialsRequired", resourceCulture);
            }
        }
        
        internal static string Credits {
            get {
                return ResourceManager.GetString("Credits", resourceCulture);
            }
        }
        
        internal static string CreditsButtonAdd1000 {
            get {
                return ResourceManager.GetString("CreditsButtonAdd1000", resourceCulture);
            }
        }
        
        internal static string CreditsButtonAdd10000 {
            get {
                return ResourceManager.GetString("CreditsButtonAdd10000", resourceCulture);
            }
        }
        
        internal static string CreditsButtonAdd50000 {
            get {
                return ResourceManager.GetString("CreditsButtonAdd50000", resourceCulture);
            }
        }
        
        internal static string CreditsFeatureBuyWhenNeed {
            get {
                return ResourceManager.GetString("CreditsFeatureBuyWhenNeed", resourceCulture);
            }
        }
        
        internal static string CreditsFeatureEuropeServers {
            get {
                return ResourceManager.GetString("CreditsFeatureEuropeServers", resourceCulture);
            }
        }
        
        internal static string CreditsFeatureInstantAccess {
            get {
                return ResourceManager.GetString("CreditsFeatureInstantAccess", resourceCulture);
            }
        }
        
        internal static string CreditsFeatureNeverExpires {
            get {
                return ResourceManager.GetString("CreditsFeatureNeverExpires", resourceCulture);
            }
        }
        
        internal static string CreditsFeatureSharedLicenses {
            get {
                return ResourceManager.GetString("CreditsFeatureSharedLicenses", resourceCulture);
            }
        }
        
        internal static string CreditsLeft {
            get {
                return ResourceManager.GetString("CreditsLeft", resourceCulture);
            }
        }
        
        internal static string CreditsPaywallNoCommitment {
            get {
                return ResourceManager.GetString("CreditsPaywallNoCommitment", resourceCulture);
            }
        }
        
        internal static string CreditsPaywallSubtitle {
            get {
                return ResourceManager.GetString("CreditsPaywallSubtitle", resourceCulture);
            }
        }
        
        internal static string CreditsPaywallTitle {
            get {
                return ResourceManager.GetString("CreditsPaywallTitle", resourceCulture);
            }
        }
        
        internal static string CreditsPerCredit1000 {
            get {
                return ResourceManager.GetString("CreditsPerCredit1000", resourceCulture);
            }
        }
        
        internal static string CreditsPerCredit10000 {
            get {
                return ResourceManager.GetString("CreditsPerCredit10000", resourceCulture);
            }
        }
        
        internal static string CreditsPerCredit50000 {
            get {
                return ResourceManager.GetString("CreditsPerCredit50000", resourceCulture);
            }
        }
        
        internal static string CreditsPlan1000 {
            get {
                return ResourceManager.GetString("CreditsPlan1000", resourceCulture);
            }
        }
        
        internal static string CreditsPlan10000 {
            get {
                return ResourceManager.GetString("CreditsPlan10000", resourceCulture);
            }
        }
        
        internal static string CreditsPlan50000 {
            get {
                return ResourceManager.GetString("CreditsPlan50000", resourceCulture);
            }
        }
        
        internal static string CropLivePreview {
            get {
                return ResourceManager.GetString("CropLivePreview", resourceCulture);
            }
        }
        
        internal static string CropLivePreviewDesc {
            get {
                return ResourceManager.GetString("CropLivePreviewDesc", resourceCulture);
            }
        }
        
        internal static string Currency {
            get {
                return ResourceManager.GetString("Currency", resourceCulture);
            }
        }
        
        internal static string Current {
            get {
                return ResourceManager.GetString("Current", resourceCulture);
            }
        }
        
        internal static string Custom {
            get {
                return ResourceManager.GetString("Custom", resourceCulture);
            }
        }
        
        internal static string CustomBackground {
            get {
                return ResourceManager.GetString("CustomBackground", resourceCulture);
            }
        }
        
        internal static string CustomBackgroundDesc {
            get {
                return ResourceManager.GetString("CustomBackgroundDesc", resourceCulture);
            }
        }
        
        internal static string CustomBackgrounds {
            get {
                return ResourceManager.GetString("CustomBackgrounds", resourceCulture);
            }
        }
        
        internal static string CustomBackgroundsDesc {
            get {
                return ResourceManager.GetString("CustomBackgroundsDesc", resourceCulture);
            }
        }
        
        internal static string CustomImage {
            get {
                return ResourceManager.GetString("CustomImage", resourceCulture);
            }
        }
        
        internal static string Customization {
            get {
                return ResourceManager.GetString("Customization", resourceCulture);
            }
        }
        
        internal static string CustomizeAfterSetup {
            get {
                return ResourceManager.GetString("CustomizeAfterSetup", resourceCulture);
            }
        }
        
        internal static string CustomizeMicrosite {
            get {
                return ResourceManager.GetString("CustomizeMicrosite", resourceCulture);
            }
        }
        
        internal static string CustomizeMicrositeDesc {
            get {
                return ResourceManager.GetString("CustomizeMicrositeDesc", resourceCulture);
            }
        }
        
        internal static string CustomizeTexts {
            get {
                return ResourceManager.GetString("CustomizeTexts", resourceCulture);
            }
        }
        
        internal static string CustomizeTextsDesc {
            get {
                return ResourceManager.GetString("CustomizeTextsDesc", resourceCulture);
            }
        }
        
        internal static string CustomPrompt {
            get {
                return ResourceManager.GetString("CustomPrompt", resourceCulture);
            }
        }
        
        internal static string CustomSMSMessage {
            get {
                return ResourceManager.GetString("CustomSMSMessage", resourceCulture);
            }
        }
        
        internal static string CustomText {
            get {
                return ResourceManager.GetString("CustomText", resourceCulture);
            }
        }
        
        internal static string CustomTextDesc {
            get {
                return ResourceManager.GetString("CustomTextDesc", resourceCulture);
            }
        }
        
        internal static string CustomTheme {
            get {
                return ResourceManager.GetString("CustomTheme", resourceCulture);
            }
        }
        
        internal static string CustomTiming {
            get {
                return ResourceManager.GetString("CustomTiming", resourceCulture);
            }
        }
        
        internal static string CustomWhatsAppMessage {
            get {
                return ResourceManager.GetString("CustomWhatsAppMessage", resourceCulture);
            }
        }
        
        internal static string Darker {
            get {
                return ResourceManager.GetString("Darker", resourceCulture);
            }
        }
        
        internal static string DarkModeTheme {
            get {
                return ResourceManager.GetString("DarkModeTheme", resourceCulture);
            }
        }
        
        internal static string Dashboard {
            get {
                return ResourceManager.GetString("Dashboard", resourceCulture);
            }
        }
        
        internal static string DashboardIcon {
            get {
                return ResourceManager.GetString("DashboardIcon", resourceCulture);
            }
        }
        
        internal static string DashboardIconDesc {
            get {
                return ResourceManager.GetString("DashboardIconDesc", resourceCulture);
            }
        }
        
        internal static string DashboardPIN {
            get {
                return ResourceManager.GetString("DashboardPIN", resourceCulture);
            }
        }
        
        internal static string DashboardPINDesc {
            get {
                return ResourceManager.GetString("DashboardPINDesc", resourceCulture);
            }
        }
        
        internal static string DashboardSubtitle {
            get {
                return ResourceManager.GetString("DashboardSubtitle", resourceCulture);
            }
        }
        
        internal static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        internal static string DaysLeft {
            get {
                return ResourceManager.GetString("DaysLeft", resourceCulture);
            }
        }
        
        internal static string Default {
            get {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }
        
        internal static string DefaultAiVideos {
            get {
                return ResourceManager.GetString("DefaultAiVideos", resourceCulture);
            }
        }
        
        internal static string DefaultBackground {
            get {
                return ResourceManager.GetString("DefaultBackground", resourceCulture);
            }
        }
        
        internal static string DefaultBackgroundDesc {
            get {
                return ResourceManager.GetString("DefaultBackgroundDesc", resourceCulture);
            }
        }
        
        internal static string DefaultBadge {
            get {
                return ResourceManager.GetString("DefaultBadge", resourceCulture);
            }
        }
        
        internal static string DefaultEffects {
            get {
                return ResourceManager.GetString("DefaultEffects", resourceCulture);
            }
        }
        
        internal static string DefaultEvent {
            get {
                return ResourceManager.GetString("DefaultEvent", resourceCulture);
            }
        }
        
        internal static string DefaultEventMotto {
            get {
                return ResourceManager.GetString("DefaultEventMotto", resourceCulture);
            }
        }
        
        internal static string DefaultGallery {
            get {
                return ResourceManager.GetString("DefaultGallery", resourceCulture);
            }
        }
        
        internal static string DefaultLogo {
            get {
                return ResourceManager.GetString("DefaultLogo", resourceCulture);
            }
        }
        
        internal static string DefaultLogoDesc {
            get {
                return ResourceManager.GetString("DefaultLogoDesc", resourceCulture);
            }
        }
        
        internal static string DefaultModel {
            get {
                return ResourceManager.GetString("DefaultModel", resourceCulture);
            }
        }
        
        internal static string DefaultPauseMessage {
            get {
                return ResourceManager.GetString("DefaultPauseMessage", resourceCulture);
            }
        }
        
        internal static string DefaultPauseTitle {
            get {
                return ResourceManager.GetString("DefaultPauseTitle", resourceCulture);
            }
        }
        
        internal static string DefaultSettings {
            get {
                return ResourceManager.GetString("DefaultSettings", resourceCulture);
            }
        }
        
        internal static string DefaultWhatsAppMessageText {
            get {
                return ResourceManager.GetString("DefaultWhatsAppMessageText", resourceCulture);
            }
        }
        
        internal static string DefaultWhiteLabelEnabled {
            get {
                return ResourceManager.GetString("DefaultWhiteLabelEnabled", resourceCulture);
            }
        }
        
        internal static string DefaultWhiteLabelEnabledDesc {
            get {
                return ResourceManager.GetString("DefaultWhiteLabelEnabledDesc", resourceCulture);
            }
        }
        
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        internal static string DeleteAccount {
            get {
                return ResourceManager.GetString("DeleteAccount", resourceCulture);
            }
        }
        
        internal static string DeleteAccountConfirmationMessage {
            get {
                return ResourceManager.GetString("DeleteAccountConfirmationMessage", resourceCulture);
            }
        }
        
        internal static string DeleteEffectsConfirmation {
            get {
                return ResourceManager.GetString("DeleteEffectsConfirmation", resourceCulture);
            }
        }
        
        internal static string DeleteEffectsTitle {
            get {
                return ResourceManager.GetString("DeleteEffectsTitle", resourceCulture);
            }
        }
        
        internal static string DeleteEvent {
            get {
                return ResourceManager.GetString("DeleteEvent", resourceCulture);
            }
        }
        
        internal static string DeleteEventConfirmation {
            get {
                return ResourceManager.GetString("DeleteEventConfirmation", resourceCulture);
            }
        }
        
        internal static string DeleteEventWarning {
            get {
                return ResourceManager.GetString("DeleteEventWarning", resourceCulture);
            }
        }
        
        internal static string DeleteFieldDesc {
            get {
                return ResourceManager.GetString("DeleteFieldDesc", resourceCulture);
            }
        }
        
        internal static string DeleteFieldTitleFormat {
            get {
                return ResourceManager.GetString("DeleteFieldTitleFormat", resourceCulture);
            }
        }
        
        internal static string DeleteGallery {
            get {
                return ResourceManager.GetString("DeleteGallery", resourceCulture);
            }
        }
        
        internal static string DeleteGalleryConfirmation {
            get {
                return ResourceManager.GetString("DeleteGalleryConfirmation", resourceCulture);
            }
        }
        
        internal static string DeleteLayer {
            get {
                return ResourceManager.GetString("DeleteLayer", resourceCulture);
            }
        }
        
        internal static string DeleteLayerConfirmation {
            get {
                return ResourceManager.GetString("DeleteLayerConfirmation", resourceCulture);
            }
        }
        
        internal static string DeleteOptionTitleFormat {
            get {
                return ResourceManager.GetString("DeleteOptionTitleFormat", resourceCulture);
            }
        }
        
        internal static string DeleteSelected {
            get {
                return ResourceManager.GetString("DeleteSelected", resourceCulture);
            }
        }
        
        internal static string DeleteTemplateTitleFormat {
            get {
                return ResourceManager.GetString("DeleteTemplateTitleFormat", resourceCulture);
            }
        }
        
        internal static string Deny {
            get {
                return ResourceManager.GetString("Deny", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string Descriptions {
            get {
                return ResourceManager.GetString("Descriptions", resourceCulture);
            }
        }
        
        internal static string Deselect {
            get {
                return ResourceManager.GetString("Deselect", resourceCulture);
            }
        }
        
        internal static string Design {
            get {
                return ResourceManager.GetString("Design", resourceCulture);
            }
        }
        
        internal static string Desktop {
            get {
                return ResourceManager.GetString("Desktop", resourceCulture);
            }
        }
        
        internal static string DesktopEditing {
            get {
                return ResourceManager.GetString("DesktopEditing", resourceCulture);
            }
        }
        
        internal static string DesktopEditingDesc {
            get {
                return ResourceManager.GetString("DesktopEditingDesc", resourceCulture);
            }
        }
        
        internal static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }
        
        internal static string Diagonal {
            get {
                return ResourceManager.GetString("Diagonal", resourceCulture);
            }
        }
        
        internal static string DiagonalReverse {
            get {
                return ResourceManager.GetString("DiagonalReverse", resourceCulture);
            }
        }
        
        internal static string Diamond {
            get {
                return ResourceManager.GetString("Diamond", resourceCulture);
            }
        }
        
        internal static string Digital {
            get {
                return ResourceManager.GetString("Digital", resourceCulture);
            }
        }
        
        internal static string DigitalDownloadDesc {
            get {
                return ResourceManager.GetString("DigitalDownloadDesc", resourceCulture);
            }
        }
        
        internal static string DigitalDownloadTitle {
            get {
                return ResourceManager.GetString("DigitalDownloadTitle", resourceCulture);
            }
        }
        
        internal static string DisableAutoRotate {
            get {
                return ResourceManager.GetString("DisableAutoRotate", resourceCulture);
            }
        }
        
        internal static string DisableAutoTrigger {
            get {
                return ResourceManager.GetString("DisableAutoTrigger", resourceCulture);
            }
        }
        
        internal static string DisableButtonLabels {
            get {
                return ResourceManager.GetString("DisableButtonLabels", resourceCulture);
            }
        }
        
        internal static string DisableCancelButton {
            get {
                return ResourceManager.GetString("DisableCancelButton", resourceCulture);
            }
        }
        
        internal static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }
        
        internal static string DisableDashboardIcon {
            get {
                return ResourceManager.GetString("DisableDashboardIcon", resourceCulture);
            }
        }
        
        internal static string DisableDoneButton {
            get {
                return ResourceManager.GetString("DisableDoneButton", resourceCulture);
            }
        }
        
        internal static string DisabledSubtitle {
            get {
                return ResourceManager.GetString("DisabledSubtitle", resourceCulture);
            }
        }
        
        internal static string DisableEmail {
            get {
                return ResourceManager.GetString("DisableEmail", resourceCulture);
            }
        }
        
        internal static string DisableGalleryButton {
            get {
                return ResourceManager.GetString("DisableGalleryButton", resourceCulture);
            }
        }
        
        internal static string DisableGuestQR {
            get {
                return ResourceManager.GetString("DisableGuestQR", resourceCulture);
            }
        }
        
        internal static string DisableLivePreview {
            get {
                return ResourceManager.GetString("DisableLivePreview", resourceCulture);
            }
        }
        
        internal static string DisablePauseScreen {
            get {
                return ResourceManager.GetString("DisablePauseScreen", resourceCulture);
            }
        }
        
        internal static string DisableQRCode {
            get {
                return ResourceManager.GetString("DisableQRCode", resourceCulture);
            }
        }
        
        internal static string DisableRetakeButton {
            get {
                return ResourceManager.GetString("DisableRetakeButton", resourceCulture);
            }
        }
        
        internal static string DisableScreenText {
            get {
                return ResourceManager.GetString("DisableScreenText", resourceCulture);
            }
        }
        
        internal static string DisableSessionButtons {
            get {
                return ResourceManager.GetString("DisableSessionButtons", resourceCulture);
            }
        }
        
        internal static string DisableSharingButtons {
            get {
                return ResourceManager.GetString("DisableSharingButtons", resourceCulture);
            }
        }
        
        internal static string DisableSharingScreen {
            get {
                return ResourceManager.GetString("DisableSharingScreen", resourceCulture);
            }
        }
        
        internal static string DisableSMS {
            get {
                return ResourceManager.GetString("DisableSMS", resourceCulture);
            }
        }
    }
}
