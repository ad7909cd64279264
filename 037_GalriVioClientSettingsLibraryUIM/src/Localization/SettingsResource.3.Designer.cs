namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Localization {
    
    
    internal partial class SettingsResource {
        
        internal static string DisableThumbnails {
            get {
                return ResourceManager.GetString("DisableThumbnails", resourceCulture);
            }
        }
        
        internal static string DisableVoiceGuidance {
            get {
                return ResourceManager.GetString("DisableVoiceGuidance", resourceCulture);
            }
        }
        
        internal static string DisableWhatsApp {
            get {
                return ResourceManager.GetString("DisableWhatsApp", resourceCulture);
            }
        }
        
        internal static string Disclaimer {
            get {
                return ResourceManager.GetString("Disclaimer", resourceCulture);
            }
        }
        
        internal static string DisclaimerDesc {
            get {
                return ResourceManager.GetString("DisclaimerDesc", resourceCulture);
            }
        }
        
        internal static string DisclaimerPreview {
            get {
                return ResourceManager.GetString("DisclaimerPreview", resourceCulture);
            }
        }
        
        internal static string DisclaimerPreviewSubtitle {
            get {
                return ResourceManager.GetString("DisclaimerPreviewSubtitle", resourceCulture);
            }
        }
        
        internal static string DisclaimerScreenBackground {
            get {
                return ResourceManager.GetString("DisclaimerScreenBackground", resourceCulture);
            }
        }
        
        internal static string DisclaimerScreenBackgroundDesc {
            get {
                return ResourceManager.GetString("DisclaimerScreenBackgroundDesc", resourceCulture);
            }
        }
        
        internal static string DisclaimerTab {
            get {
                return ResourceManager.GetString("DisclaimerTab", resourceCulture);
            }
        }
        
        internal static string DisclaimerText {
            get {
                return ResourceManager.GetString("DisclaimerText", resourceCulture);
            }
        }
        
        internal static string DisclaimerTextDesc {
            get {
                return ResourceManager.GetString("DisclaimerTextDesc", resourceCulture);
            }
        }
        
        internal static string DisclaimerTextPlaceholder {
            get {
                return ResourceManager.GetString("DisclaimerTextPlaceholder", resourceCulture);
            }
        }
        
        internal static string DisclaimerTitle {
            get {
                return ResourceManager.GetString("DisclaimerTitle", resourceCulture);
            }
        }
        
        internal static string DisclaimerTitleDesc {
            get {
                return ResourceManager.GetString("DisclaimerTitleDesc", resourceCulture);
            }
        }
        
        internal static string DisclaimerTitlePlaceholder {
            get {
                return ResourceManager.GetString("DisclaimerTitlePlaceholder", resourceCulture);
            }
        }
        
        internal static string DisclaimerWarning {
            get {
                return ResourceManager.GetString("DisclaimerWarning", resourceCulture);
            }
        }
        
        internal static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        
        internal static string DisconnectAccount {
            get {
                return ResourceManager.GetString("DisconnectAccount", resourceCulture);
            }
        }
        
        internal static string DisconnectBtn {
            get {
                return ResourceManager.GetString("DisconnectBtn", resourceCulture);
            }
        }
        
        internal static string DisconnectConfirmDesc {
            get {
                return ResourceManager.GetString("DisconnectConfirmDesc", resourceCulture);
            }
        }
        
        internal static string DisconnectConfirmTitle {
            get {
                return ResourceManager.GetString("DisconnectConfirmTitle", resourceCulture);
            }
        }
        
        internal static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        internal static string DiscoverAllFeatures {
            get {
                return ResourceManager.GetString("DiscoverAllFeatures", resourceCulture);
            }
        }
        
        internal static string DiscoverMore {
            get {
                return ResourceManager.GetString("DiscoverMore", resourceCulture);
            }
        }
        
        internal static string DiscoverNow {
            get {
                return ResourceManager.GetString("DiscoverNow", resourceCulture);
            }
        }
        
        internal static string Dismiss {
            get {
                return ResourceManager.GetString("Dismiss", resourceCulture);
            }
        }
        
        internal static string Distribute {
            get {
                return ResourceManager.GetString("Distribute", resourceCulture);
            }
        }
        
        internal static string DistributeHorizontally {
            get {
                return ResourceManager.GetString("DistributeHorizontally", resourceCulture);
            }
        }
        
        internal static string DistributeVertically {
            get {
                return ResourceManager.GetString("DistributeVertically", resourceCulture);
            }
        }
        
        internal static string DnsSetupInstructions {
            get {
                return ResourceManager.GetString("DnsSetupInstructions", resourceCulture);
            }
        }
        
        internal static string DnsSetupInstructionsDesc {
            get {
                return ResourceManager.GetString("DnsSetupInstructionsDesc", resourceCulture);
            }
        }
        
        internal static string DnsStep1Desc {
            get {
                return ResourceManager.GetString("DnsStep1Desc", resourceCulture);
            }
        }
        
        internal static string DnsStep1Title {
            get {
                return ResourceManager.GetString("DnsStep1Title", resourceCulture);
            }
        }
        
        internal static string DnsStep2Desc {
            get {
                return ResourceManager.GetString("DnsStep2Desc", resourceCulture);
            }
        }
        
        internal static string DnsStep2Title {
            get {
                return ResourceManager.GetString("DnsStep2Title", resourceCulture);
            }
        }
        
        internal static string DnsStep3ConflictDetected {
            get {
                return ResourceManager.GetString("DnsStep3ConflictDetected", resourceCulture);
            }
        }
        
        internal static string DnsStep3ConflictWarning {
            get {
                return ResourceManager.GetString("DnsStep3ConflictWarning", resourceCulture);
            }
        }
        
        internal static string DnsStep3Desc {
            get {
                return ResourceManager.GetString("DnsStep3Desc", resourceCulture);
            }
        }
        
        internal static string DnsStep3Title {
            get {
                return ResourceManager.GetString("DnsStep3Title", resourceCulture);
            }
        }
        
        internal static string DnsVerificationNote {
            get {
                return ResourceManager.GetString("DnsVerificationNote", resourceCulture);
            }
        }
        
        internal static string DomainConnected {
            get {
                return ResourceManager.GetString("DomainConnected", resourceCulture);
            }
        }
        
        internal static string DomainSettings {
            get {
                return ResourceManager.GetString("DomainSettings", resourceCulture);
            }
        }
        
        internal static string DomainTab {
            get {
                return ResourceManager.GetString("DomainTab", resourceCulture);
            }
        }
        
        internal static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        internal static string DoneButtonDesc {
            get {
                return ResourceManager.GetString("DoneButtonDesc", resourceCulture);
            }
        }
        
        internal static string DoneButtonTitle {
            get {
                return ResourceManager.GetString("DoneButtonTitle", resourceCulture);
            }
        }
        
        internal static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        internal static string DownloadingFile {
            get {
                return ResourceManager.GetString("DownloadingFile", resourceCulture);
            }
        }
        
        internal static string DownloadOnly {
            get {
                return ResourceManager.GetString("DownloadOnly", resourceCulture);
            }
        }
        
        internal static string DownloadPrice {
            get {
                return ResourceManager.GetString("DownloadPrice", resourceCulture);
            }
        }
        
        internal static string DownloadPricePlaceholder {
            get {
                return ResourceManager.GetString("DownloadPricePlaceholder", resourceCulture);
            }
        }
        
        internal static string DownloadProductName {
            get {
                return ResourceManager.GetString("DownloadProductName", resourceCulture);
            }
        }
        
        internal static string DownloadProductSubtitle {
            get {
                return ResourceManager.GetString("DownloadProductSubtitle", resourceCulture);
            }
        }
        
        internal static string DownloadProductSubtitlePlaceholder {
            get {
                return ResourceManager.GetString("DownloadProductSubtitlePlaceholder", resourceCulture);
            }
        }
        
        internal static string DownloadTrial {
            get {
                return ResourceManager.GetString("DownloadTrial", resourceCulture);
            }
        }
        
        internal static string DragToReorder {
            get {
                return ResourceManager.GetString("DragToReorder", resourceCulture);
            }
        }
        
        internal static string DrawButton {
            get {
                return ResourceManager.GetString("DrawButton", resourceCulture);
            }
        }
        
        internal static string DrawButtonDesc {
            get {
                return ResourceManager.GetString("DrawButtonDesc", resourceCulture);
            }
        }
        
        internal static string DropFilesHere {
            get {
                return ResourceManager.GetString("DropFilesHere", resourceCulture);
            }
        }
        
        internal static string DSLRCamera {
            get {
                return ResourceManager.GetString("DSLRCamera", resourceCulture);
            }
        }
        
        internal static string DSLRCameraDesc {
            get {
                return ResourceManager.GetString("DSLRCameraDesc", resourceCulture);
            }
        }
        
        internal static string Duplicate {
            get {
                return ResourceManager.GetString("Duplicate", resourceCulture);
            }
        }
        
        internal static string DuplicateBtn {
            get {
                return ResourceManager.GetString("DuplicateBtn", resourceCulture);
            }
        }
        
        internal static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        internal static string EditAndClone {
            get {
                return ResourceManager.GetString("EditAndClone", resourceCulture);
            }
        }
        
        internal static string EditAndCustomize {
            get {
                return ResourceManager.GetString("EditAndCustomize", resourceCulture);
            }
        }
        
        internal static string EditAndCustomizeDesc {
            get {
                return ResourceManager.GetString("EditAndCustomizeDesc", resourceCulture);
            }
        }
        
        internal static string EditBtn {
            get {
                return ResourceManager.GetString("EditBtn", resourceCulture);
            }
        }
        
        internal static string EditDetails {
            get {
                return ResourceManager.GetString("EditDetails", resourceCulture);
            }
        }
        
        internal static string EditEvent {
            get {
                return ResourceManager.GetString("EditEvent", resourceCulture);
            }
        }
        
        internal static string EditEventDesc {
            get {
                return ResourceManager.GetString("EditEventDesc", resourceCulture);
            }
        }
        
        internal static string EditGallery {
            get {
                return ResourceManager.GetString("EditGallery", resourceCulture);
            }
        }
        
        internal static string EditGalleryDesc {
            get {
                return ResourceManager.GetString("EditGalleryDesc", resourceCulture);
            }
        }
        
        internal static string EditorEffects {
            get {
                return ResourceManager.GetString("EditorEffects", resourceCulture);
            }
        }
        
        internal static string EditOriginalPhoto {
            get {
                return ResourceManager.GetString("EditOriginalPhoto", resourceCulture);
            }
        }
        
        internal static string EditOriginalPhotoHint {
            get {
                return ResourceManager.GetString("EditOriginalPhotoHint", resourceCulture);
            }
        }
        
        internal static string EffectName {
            get {
                return ResourceManager.GetString("EffectName", resourceCulture);
            }
        }
        
        internal static string EffectNameDesc {
            get {
                return ResourceManager.GetString("EffectNameDesc", resourceCulture);
            }
        }
        
        internal static string EffectNamePlaceholder {
            get {
                return ResourceManager.GetString("EffectNamePlaceholder", resourceCulture);
            }
        }
        
        internal static string EffectOutput {
            get {
                return ResourceManager.GetString("EffectOutput", resourceCulture);
            }
        }
        
        internal static string EffectPreview {
            get {
                return ResourceManager.GetString("EffectPreview", resourceCulture);
            }
        }
        
        internal static string EffectPreviewDesc {
            get {
                return ResourceManager.GetString("EffectPreviewDesc", resourceCulture);
            }
        }
        
        internal static string EffectPreviewFemale {
            get {
                return ResourceManager.GetString("EffectPreviewFemale", resourceCulture);
            }
        }
        
        internal static string EffectPreviewMale {
            get {
                return ResourceManager.GetString("EffectPreviewMale", resourceCulture);
            }
        }
        
        internal static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        internal static string EmailAddress {
            get {
                return ResourceManager.GetString("EmailAddress", resourceCulture);
            }
        }
        
        internal static string EmailError {
            get {
                return ResourceManager.GetString("EmailError", resourceCulture);
            }
        }
        
        internal static string EmailField {
            get {
                return ResourceManager.GetString("EmailField", resourceCulture);
            }
        }
        
        internal static string EmailMessagePlaceholder {
            get {
                return ResourceManager.GetString("EmailMessagePlaceholder", resourceCulture);
            }
        }
        
        internal static string EmailProvider {
            get {
                return ResourceManager.GetString("EmailProvider", resourceCulture);
            }
        }
        
        internal static string EmailSendAsAttachment {
            get {
                return ResourceManager.GetString("EmailSendAsAttachment", resourceCulture);
            }
        }
        
        internal static string EmailSendAsAttachmentDesc {
            get {
                return ResourceManager.GetString("EmailSendAsAttachmentDesc", resourceCulture);
            }
        }
        
        internal static string EmailSentMessage {
            get {
                return ResourceManager.GetString("EmailSentMessage", resourceCulture);
            }
        }
        
        internal static string EmailSentTitle {
            get {
                return ResourceManager.GetString("EmailSentTitle", resourceCulture);
            }
        }
        
        internal static string EmailSettings {
            get {
                return ResourceManager.GetString("EmailSettings", resourceCulture);
            }
        }
        
        internal static string EmailSettingsDesc {
            get {
                return ResourceManager.GetString("EmailSettingsDesc", resourceCulture);
            }
        }
        
        internal static string EmailSharing {
            get {
                return ResourceManager.GetString("EmailSharing", resourceCulture);
            }
        }
        
        internal static string EmailSharingDesc {
            get {
                return ResourceManager.GetString("EmailSharingDesc", resourceCulture);
            }
        }
        
        internal static string EmailTemplate {
            get {
                return ResourceManager.GetString("EmailTemplate", resourceCulture);
            }
        }
        
        internal static string EmailTemplateDesc {
            get {
                return ResourceManager.GetString("EmailTemplateDesc", resourceCulture);
            }
        }
        
        internal static string Enable {
            get {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }
        
        internal static string Enable2InchCut {
            get {
                return ResourceManager.GetString("Enable2InchCut", resourceCulture);
            }
        }
        
        internal static string Enable2InchCutDesc {
            get {
                return ResourceManager.GetString("Enable2InchCutDesc", resourceCulture);
            }
        }
        
        internal static string EnableAutoRotate {
            get {
                return ResourceManager.GetString("EnableAutoRotate", resourceCulture);
            }
        }
        
        internal static string EnableAutoTrigger {
            get {
                return ResourceManager.GetString("EnableAutoTrigger", resourceCulture);
            }
        }
        
        internal static string EnableAutoTriggerDesc {
            get {
                return ResourceManager.GetString("EnableAutoTriggerDesc", resourceCulture);
            }
        }
        
        internal static string EnableButtonLabels {
            get {
                return ResourceManager.GetString("EnableButtonLabels", resourceCulture);
            }
        }
        
        internal static string EnableButtonLabelsDesc {
            get {
                return ResourceManager.GetString("EnableButtonLabelsDesc", resourceCulture);
            }
        }
        
        internal static string EnableCancelButton {
            get {
                return ResourceManager.GetString("EnableCancelButton", resourceCulture);
            }
        }
        
        internal static string EnableCancelButtonDesc {
            get {
                return ResourceManager.GetString("EnableCancelButtonDesc", resourceCulture);
            }
        }
        
        internal static string EnableCustomTextsDesc {
            get {
                return ResourceManager.GetString("EnableCustomTextsDesc", resourceCulture);
            }
        }
        
        internal static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        
        internal static string EnableDashboardIcon {
            get {
                return ResourceManager.GetString("EnableDashboardIcon", resourceCulture);
            }
        }
        
        internal static string EnableDashboardIconDesc {
            get {
                return ResourceManager.GetString("EnableDashboardIconDesc", resourceCulture);
            }
        }
        
        internal static string EnableDoneButton {
            get {
                return ResourceManager.GetString("EnableDoneButton", resourceCulture);
            }
        }
        
        internal static string EnableDoneButtonDesc {
            get {
                return ResourceManager.GetString("EnableDoneButtonDesc", resourceCulture);
            }
        }
        
        internal static string EnabledSubtitle {
            get {
                return ResourceManager.GetString("EnabledSubtitle", resourceCulture);
            }
        }
        
        internal static string EnableEmail {
            get {
                return ResourceManager.GetString("EnableEmail", resourceCulture);
            }
        }
        
        internal static string EnableEmailDesc {
            get {
                return ResourceManager.GetString("EnableEmailDesc", resourceCulture);
            }
        }
        
        internal static string EnableGalleryButton {
            get {
                return ResourceManager.GetString("EnableGalleryButton", resourceCulture);
            }
        }
        
        internal static string EnableGalleryButtonDesc {
            get {
                return ResourceManager.GetString("EnableGalleryButtonDesc", resourceCulture);
            }
        }
        
        internal static string EnableGalleryDesc {
            get {
                return ResourceManager.GetString("EnableGalleryDesc", resourceCulture);
            }
        }
        
        internal static string EnableGifModeMessage {
            get {
                return ResourceManager.GetString("EnableGifModeMessage", resourceCulture);
            }
        }
        
        internal static string EnableGifModeTitle {
            get {
                return ResourceManager.GetString("EnableGifModeTitle", resourceCulture);
            }
        }
        
        internal static string EnableGuestQR {
            get {
                return ResourceManager.GetString("EnableGuestQR", resourceCulture);
            }
        }
        
        internal static string EnableGuestQRDesc {
            get {
                return ResourceManager.GetString("EnableGuestQRDesc", resourceCulture);
            }
        }
        
        internal static string EnableLivePreview {
            get {
                return ResourceManager.GetString("EnableLivePreview", resourceCulture);
            }
        }
        
        internal static string EnableLivePreviewDesc {
            get {
                return ResourceManager.GetString("EnableLivePreviewDesc", resourceCulture);
            }
        }
        
        internal static string EnablePauseScreen {
            get {
                return ResourceManager.GetString("EnablePauseScreen", resourceCulture);
            }
        }
        
        internal static string EnablePauseScreenSwitchDesc {
            get {
                return ResourceManager.GetString("EnablePauseScreenSwitchDesc", resourceCulture);
            }
        }
        
        internal static string EnablePhotoModeMessage {
            get {
                return ResourceManager.GetString("EnablePhotoModeMessage", resourceCulture);
            }
        }
        
        internal static string EnablePhotoModeTitle {
            get {
                return ResourceManager.GetString("EnablePhotoModeTitle", resourceCulture);
            }
        }
        
        internal static string EnableQRCode {
            get {
                return ResourceManager.GetString("EnableQRCode", resourceCulture);
            }
        }
        
        internal static string EnableQRCodeDesc {
            get {
                return ResourceManager.GetString("EnableQRCodeDesc", resourceCulture);
            }
        }
        
        internal static string EnableRetakeButton {
            get {
                return ResourceManager.GetString("EnableRetakeButton", resourceCulture);
            }
        }
        
        internal static string EnableRetakeButtonDesc {
            get {
                return ResourceManager.GetString("EnableRetakeButtonDesc", resourceCulture);
            }
        }
        
        internal static string EnableScreenText {
            get {
                return ResourceManager.GetString("EnableScreenText", resourceCulture);
            }
        }
        
        internal static string EnableSessionButtons {
            get {
                return ResourceManager.GetString("EnableSessionButtons", resourceCulture);
            }
        }
        
        internal static string EnableSessionButtonsDesc {
            get {
                return ResourceManager.GetString("EnableSessionButtonsDesc", resourceCulture);
            }
        }
        
        internal static string EnableSessionTimeout {
            get {
                return ResourceManager.GetString("EnableSessionTimeout", resourceCulture);
            }
        }
        
        internal static string EnableSharingButtons {
            get {
                return ResourceManager.GetString("EnableSharingButtons", resourceCulture);
            }
        }
        
        internal static string EnableSharingButtonsDesc {
            get {
                return ResourceManager.GetString("EnableSharingButtonsDesc", resourceCulture);
            }
        }
        
        internal static string EnableSharingScreen {
            get {
                return ResourceManager.GetString("EnableSharingScreen", resourceCulture);
            }
        }
        
        internal static string EnableSharingScreenDesc {
            get {
                return ResourceManager.GetString("EnableSharingScreenDesc", resourceCulture);
            }
        }
        
        internal static string EnableSMS {
            get {
                return ResourceManager.GetString("EnableSMS", resourceCulture);
            }
        }
        
        internal static string EnableSMSSubtitle {
            get {
                return ResourceManager.GetString("EnableSMSSubtitle", resourceCulture);
            }
        }
        
        internal static string EnableSurveyDesc {
            get {
                return ResourceManager.GetString("EnableSurveyDesc", resourceCulture);
            }
        }
        
        internal static string EnableSurveyTitle {
            get {
                return ResourceManager.GetString("EnableSurveyTitle", resourceCulture);
            }
        }
        
        internal static string EnableThumbnails {
            get {
                return ResourceManager.GetString("EnableThumbnails", resourceCulture);
            }
        }
        
        internal static string EnableThumbnailsDesc {
            get {
                return ResourceManager.GetString("EnableThumbnailsDesc", resourceCulture);
            }
        }
        
        internal static string EnableVoiceGuidance {
            get {
                return ResourceManager.GetString("EnableVoiceGuidance", resourceCulture);
            }
        }
        
        internal static string EnableWhatsApp {
            get {
                return ResourceManager.GetString("EnableWhatsApp", resourceCulture);
            }
        }
        
        internal static string EnableWhatsAppDesc {
            get {
                return ResourceManager.GetString("EnableWhatsAppDesc", resourceCulture);
            }
        }
        
        internal static string EnableWhatsAppSubtitle {
            get {
                return ResourceManager.GetString("EnableWhatsAppSubtitle", resourceCulture);
            }
        }
        
        internal static string EnableWhiteLabel {
            get {
                return ResourceManager.GetString("EnableWhiteLabel", resourceCulture);
            }
        }
        
        internal static string EnableWhiteLabelDesc {
            get {
                return ResourceManager.GetString("EnableWhiteLabelDesc", resourceCulture);
            }
        }
        
        internal static string EndSession {
            get {
                return ResourceManager.GetString("EndSession", resourceCulture);
            }
        }
        
        internal static string English {
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        internal static string EnterDirectoryPath {
            get {
                return ResourceManager.GetString("EnterDirectoryPath", resourceCulture);
            }
        }
        
        internal static string EnterDisplayName {
            get {
                return ResourceManager.GetString("EnterDisplayName", resourceCulture);
            }
        }
        
        internal static string EnterImageUrl {
            get {
                return ResourceManager.GetString("EnterImageUrl", resourceCulture);
            }
        }
        
        internal static string EnterOrPasteAuthToken {
            get {
                return ResourceManager.GetString("EnterOrPasteAuthToken", resourceCulture);
            }
        }
        
        internal static string EnterPinCode {
            get {
                return ResourceManager.GetString("EnterPinCode", resourceCulture);
            }
        }
        
        internal static string EnterPinToEnableGalleryHide {
            get {
                return ResourceManager.GetString("EnterPinToEnableGalleryHide", resourceCulture);
            }
        }
        
        internal static string EnterPinToExitBooth {
            get {
                return ResourceManager.GetString("EnterPinToExitBooth", resourceCulture);
            }
        }
        
        internal static string EnterUrl {
            get {
                return ResourceManager.GetString("EnterUrl", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string Event {
            get {
                return ResourceManager.GetString("Event", resourceCulture);
            }
        }
        
        internal static string EventArchive {
            get {
                return ResourceManager.GetString("EventArchive", resourceCulture);
            }
        }
        
        internal static string EventCreditLimit {
            get {
                return ResourceManager.GetString("EventCreditLimit", resourceCulture);
            }
        }
        
        internal static string EventCreditLimitDesc {
            get {
                return ResourceManager.GetString("EventCreditLimitDesc", resourceCulture);
            }
        }
        
        internal static string EventDescHelper {
            get {
                return ResourceManager.GetString("EventDescHelper", resourceCulture);
            }
        }
        
        internal static string EventDescriptionLabel {
            get {
                return ResourceManager.GetString("EventDescriptionLabel", resourceCulture);
            }
        }
        
        internal static string EventDescriptionPlaceholder {
            get {
                return ResourceManager.GetString("EventDescriptionPlaceholder", resourceCulture);
            }
        }
        
        internal static string EventDetails {
            get {
                return ResourceManager.GetString("EventDetails", resourceCulture);
            }
        }
        
        internal static string EventDetailsDesc {
            get {
                return ResourceManager.GetString("EventDetailsDesc", resourceCulture);
            }
        }
        
        internal static string EventDetailsStep {
            get {
                return ResourceManager.GetString("EventDetailsStep", resourceCulture);
            }
        }
        
        internal static string EventExportFailed {
            get {
                return ResourceManager.GetString("EventExportFailed", resourceCulture);
            }
        }
        
        internal static string EventExportFailedShort {
            get {
                return ResourceManager.GetString("EventExportFailedShort", resourceCulture);
            }
        }
        
        internal static string EventImported {
            get {
                return ResourceManager.GetString("EventImported", resourceCulture);
            }
        }
        
        internal static string EventManagement {
            get {
                return ResourceManager.GetString("EventManagement", resourceCulture);
            }
        }
        
        internal static string EventManagementDescription {
            get {
                return ResourceManager.GetString("EventManagementDescription", resourceCulture);
            }
        }
        
        internal static string EventManagementGuideDescription {
            get {
                return ResourceManager.GetString("EventManagementGuideDescription", resourceCulture);
            }
        }
        
        internal static string EventManagementSubtitle {
            get {
                return ResourceManager.GetString("EventManagementSubtitle", resourceCulture);
            }
        }
        
        internal static string EventMode {
            get {
                return ResourceManager.GetString("EventMode", resourceCulture);
            }
        }
        
        internal static string EventModeDesc {
            get {
                return ResourceManager.GetString("EventModeDesc", resourceCulture);
            }
        }
        
        internal static string EventModeValidationMessage {
            get {
                return ResourceManager.GetString("EventModeValidationMessage", resourceCulture);
            }
        }
        
        internal static string EventMottoPlaceholder {
            get {
                return ResourceManager.GetString("EventMottoPlaceholder", resourceCulture);
            }
        }
        
        internal static string EventNameHelper {
            get {
                return ResourceManager.GetString("EventNameHelper", resourceCulture);
            }
        }
        
        internal static string EventNameLabel {
            get {
                return ResourceManager.GetString("EventNameLabel", resourceCulture);
            }
        }
        
        internal static string EventNamePlaceholder {
            get {
                return ResourceManager.GetString("EventNamePlaceholder", resourceCulture);
            }
        }
        
        internal static string EventNamePlaceholderCreate {
            get {
                return ResourceManager.GetString("EventNamePlaceholderCreate", resourceCulture);
            }
        }
        
        internal static string EventNamePlaceholderSettings {
            get {
                return ResourceManager.GetString("EventNamePlaceholderSettings", resourceCulture);
            }
        }
        
        internal static string EventNameRequired {
            get {
                return ResourceManager.GetString("EventNameRequired", resourceCulture);
            }
        }
        
        internal static string EventPrintLimit {
            get {
                return ResourceManager.GetString("EventPrintLimit", resourceCulture);
            }
        }
        
        internal static string Events {
            get {
                return ResourceManager.GetString("Events", resourceCulture);
            }
        }
        
        internal static string EventsCount {
            get {
                return ResourceManager.GetString("EventsCount", resourceCulture);
            }
        }
        
        internal static string EventsCreated {
            get {
                return ResourceManager.GetString("EventsCreated", resourceCulture);
            }
        }
        
        internal static string EventSettings {
            get {
                return ResourceManager.GetString("EventSettings", resourceCulture);
            }
        }
        
        internal static string EventSettingsConfigurationGuide {
            get {
                return ResourceManager.GetString("EventSettingsConfigurationGuide", resourceCulture);
            }
        }
        
        internal static string EventSettingsDesc {
            get {
                return ResourceManager.GetString("EventSettingsDesc", resourceCulture);
            }
        }
        
        internal static string EventSettingsDescription {
            get {
                return ResourceManager.GetString("EventSettingsDescription", resourceCulture);
            }
        }
        
        internal static string EventSettingsGuideDescription {
            get {
                return ResourceManager.GetString("EventSettingsGuideDescription", resourceCulture);
            }
        }
        
        internal static string EventType {
            get {
                return ResourceManager.GetString("EventType", resourceCulture);
            }
        }
        
        internal static string EventTypeDesc {
            get {
                return ResourceManager.GetString("EventTypeDesc", resourceCulture);
            }
        }
        
        internal static string Expand {
            get {
                return ResourceManager.GetString("Expand", resourceCulture);
            }
        }
        
        internal static string ExpandBusiness {
            get {
                return ResourceManager.GetString("ExpandBusiness", resourceCulture);
            }
        }
        
        internal static string ExpandBusinessSub {
            get {
                return ResourceManager.GetString("ExpandBusinessSub", resourceCulture);
            }
        }
        
        internal static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        internal static string ExportAsZip {
            get {
                return ResourceManager.GetString("ExportAsZip", resourceCulture);
            }
        }
        
        internal static string ExportEvent {
            get {
                return ResourceManager.GetString("ExportEvent", resourceCulture);
            }
        }
        
        internal static string ExportEventDesc {
            get {
                return ResourceManager.GetString("ExportEventDesc", resourceCulture);
            }
        }
        
        internal static string ExportHtml {
            get {
                return ResourceManager.GetString("ExportHtml", resourceCulture);
            }
        }
        
        internal static string ExportReady {
            get {
                return ResourceManager.GetString("ExportReady", resourceCulture);
            }
        }
        
        internal static string ExportReadyDesc {
            get {
                return ResourceManager.GetString("ExportReadyDesc", resourceCulture);
            }
        }
        
        internal static string ExtraBackground {
            get {
                return ResourceManager.GetString("ExtraBackground", resourceCulture);
            }
        }
        
        internal static string ExtraBackgroundDesc {
            get {
                return ResourceManager.GetString("ExtraBackgroundDesc", resourceCulture);
            }
        }
        
        internal static string F13KeyTriggerDesc {
            get {
                return ResourceManager.GetString("F13KeyTriggerDesc", resourceCulture);
            }
        }
        
        internal static string F13KeyTriggerLabel {
            get {
                return ResourceManager.GetString("F13KeyTriggerLabel", resourceCulture);
            }
        }
        
        internal static string F13StartsSession {
            get {
                return ResourceManager.GetString("F13StartsSession", resourceCulture);
            }
        }
        
        internal static string FaceDetectionFailed {
            get {
                return ResourceManager.GetString("FaceDetectionFailed", resourceCulture);
            }
        }
        
        internal static string FaceSwap {
            get {
                return ResourceManager.GetString("FaceSwap", resourceCulture);
            }
        }
        
        internal static string FaceSwapErrorTitle {
            get {
                return ResourceManager.GetString("FaceSwapErrorTitle", resourceCulture);
            }
        }
        
        internal static string FailedToCreateEvent {
            get {
                return ResourceManager.GetString("FailedToCreateEvent", resourceCulture);
            }
        }
        
        internal static string FailedToLoadContent {
            get {
                return ResourceManager.GetString("FailedToLoadContent", resourceCulture);
            }
        }
        
        internal static string FailedToSaveImage {
            get {
                return ResourceManager.GetString("FailedToSaveImage", resourceCulture);
            }
        }
        
        internal static string Fashion {
            get {
                return ResourceManager.GetString("Fashion", resourceCulture);
            }
        }
        
        internal static string Favorite {
            get {
                return ResourceManager.GetString("Favorite", resourceCulture);
            }
        }
        
        internal static string Feature1 {
            get {
                return ResourceManager.GetString("Feature1", resourceCulture);
            }
        }
        
        internal static string Feature1Annual {
            get {
                return ResourceManager.GetString("Feature1Annual", resourceCulture);
            }
        }
        
        internal static string Feature2a {
            get {
                return ResourceManager.GetString("Feature2a", resourceCulture);
            }
        }
        
        internal static string Feature2b {
            get {
                return ResourceManager.GetString("Feature2b", resourceCulture);
            }
        }
        
        internal static string Feature2c {
            get {
                return ResourceManager.GetString("Feature2c", resourceCulture);
            }
        }
    }
}
