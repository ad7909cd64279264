namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Localization {
    internal partial class SettingsResource {
        
        internal static string Feature3a {
            get {
                return ResourceManager.GetString("Feature3a", resourceCulture);
            }
        }
        
        internal static string Feature3b {
            get {
                return ResourceManager.GetString("Feature3b", resourceCulture);
            }
        }
        
        internal static string Feature3c {
            get {
                return ResourceManager.GetString("Feature3c", resourceCulture);
            }
        }
        
        internal static string Feature4 {
            get {
                return ResourceManager.GetString("Feature4", resourceCulture);
            }
        }
        
        internal static string Feature5 {
            get {
                return ResourceManager.GetString("Feature5", resourceCulture);
            }
        }
        
        internal static string Feature6 {
            get {
                return ResourceManager.GetString("Feature6", resourceCulture);
            }
        }
        
        internal static string Feature7 {
            get {
                return ResourceManager.GetString("Feature7", resourceCulture);
            }
        }
        
        internal static string Feature8a {
            get {
                return ResourceManager.GetString("Feature8a", resourceCulture);
            }
        }
        
        internal static string Feature8b {
            get {
                return ResourceManager.GetString("Feature8b", resourceCulture);
            }
        }
        
        internal static string FemalePrompt {
            get {
                return ResourceManager.GetString("FemalePrompt", resourceCulture);
            }
        }
        
        internal static string FieldCannotBeEmpty {
            get {
                return ResourceManager.GetString("FieldCannotBeEmpty", resourceCulture);
            }
        }
        
        internal static string FieldEmail {
            get {
                return ResourceManager.GetString("FieldEmail", resourceCulture);
            }
        }
        
        internal static string FieldMultiple {
            get {
                return ResourceManager.GetString("FieldMultiple", resourceCulture);
            }
        }
        
        internal static string FieldName {
            get {
                return ResourceManager.GetString("FieldName", resourceCulture);
            }
        }
        
        internal static string FieldOptions {
            get {
                return ResourceManager.GetString("FieldOptions", resourceCulture);
            }
        }
        
        internal static string FieldPhone {
            get {
                return ResourceManager.GetString("FieldPhone", resourceCulture);
            }
        }
        
        internal static string FieldText {
            get {
                return ResourceManager.GetString("FieldText", resourceCulture);
            }
        }
        
        internal static string FilePickerClickToUpload {
            get {
                return ResourceManager.GetString("FilePickerClickToUpload", resourceCulture);
            }
        }
        
        internal static string FilePickerOrDragAndDrop {
            get {
                return ResourceManager.GetString("FilePickerOrDragAndDrop", resourceCulture);
            }
        }
        
        internal static string FileSaveFailed {
            get {
                return ResourceManager.GetString("FileSaveFailed", resourceCulture);
            }
        }
        
        internal static string FileSelectionFailed {
            get {
                return ResourceManager.GetString("FileSelectionFailed", resourceCulture);
            }
        }
        
        internal static string FileTypesHint {
            get {
                return ResourceManager.GetString("FileTypesHint", resourceCulture);
            }
        }
        
        internal static string Fill {
            get {
                return ResourceManager.GetString("Fill", resourceCulture);
            }
        }
        
        internal static string FillScreen {
            get {
                return ResourceManager.GetString("FillScreen", resourceCulture);
            }
        }
        
        internal static string FilterLabel {
            get {
                return ResourceManager.GetString("FilterLabel", resourceCulture);
            }
        }
        
        internal static string FindingReaders {
            get {
                return ResourceManager.GetString("FindingReaders", resourceCulture);
            }
        }
        
        internal static string FindReaders {
            get {
                return ResourceManager.GetString("FindReaders", resourceCulture);
            }
        }
        
        internal static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        internal static string Fit {
            get {
                return ResourceManager.GetString("Fit", resourceCulture);
            }
        }
        
        internal static string FitScreen {
            get {
                return ResourceManager.GetString("FitScreen", resourceCulture);
            }
        }
        
        internal static string FitToView {
            get {
                return ResourceManager.GetString("FitToView", resourceCulture);
            }
        }
        
        internal static string FlashEffect {
            get {
                return ResourceManager.GetString("FlashEffect", resourceCulture);
            }
        }
        
        internal static string FlashEffectDesc {
            get {
                return ResourceManager.GetString("FlashEffectDesc", resourceCulture);
            }
        }
        
        internal static string FlashThickness {
            get {
                return ResourceManager.GetString("FlashThickness", resourceCulture);
            }
        }
        
        internal static string Flip {
            get {
                return ResourceManager.GetString("Flip", resourceCulture);
            }
        }
        
        internal static string FlipPreviewHorizontally {
            get {
                return ResourceManager.GetString("FlipPreviewHorizontally", resourceCulture);
            }
        }
        
        internal static string Flow {
            get {
                return ResourceManager.GetString("Flow", resourceCulture);
            }
        }
        
        internal static string FlowType {
            get {
                return ResourceManager.GetString("FlowType", resourceCulture);
            }
        }
        
        internal static string FlowTypeDesc {
            get {
                return ResourceManager.GetString("FlowTypeDesc", resourceCulture);
            }
        }
        
        internal static string FlowValidationMessage {
            get {
                return ResourceManager.GetString("FlowValidationMessage", resourceCulture);
            }
        }
        
        internal static string Foggy {
            get {
                return ResourceManager.GetString("Foggy", resourceCulture);
            }
        }
        
        internal static string Font {
            get {
                return ResourceManager.GetString("Font", resourceCulture);
            }
        }
        
        internal static string FontFallbackMessage {
            get {
                return ResourceManager.GetString("FontFallbackMessage", resourceCulture);
            }
        }
        
        internal static string FontNotAvailable {
            get {
                return ResourceManager.GetString("FontNotAvailable", resourceCulture);
            }
        }
        
        internal static string Forest {
            get {
                return ResourceManager.GetString("Forest", resourceCulture);
            }
        }
        
        internal static string Format {
            get {
                return ResourceManager.GetString("Format", resourceCulture);
            }
        }
        
        internal static string FormElementsDesc {
            get {
                return ResourceManager.GetString("FormElementsDesc", resourceCulture);
            }
        }
        
        internal static string FormElementsTitle {
            get {
                return ResourceManager.GetString("FormElementsTitle", resourceCulture);
            }
        }
        
        internal static string Framing {
            get {
                return ResourceManager.GetString("Framing", resourceCulture);
            }
        }
        
        internal static string FramingDesc {
            get {
                return ResourceManager.GetString("FramingDesc", resourceCulture);
            }
        }
        
        internal static string FreeAccess {
            get {
                return ResourceManager.GetString("FreeAccess", resourceCulture);
            }
        }
        
        internal static string FreeButtonText {
            get {
                return ResourceManager.GetString("FreeButtonText", resourceCulture);
            }
        }
        
        internal static string FreePlan {
            get {
                return ResourceManager.GetString("FreePlan", resourceCulture);
            }
        }
        
        internal static string FreePlanDesc {
            get {
                return ResourceManager.GetString("FreePlanDesc", resourceCulture);
            }
        }
        
        internal static string FreeTrial {
            get {
                return ResourceManager.GetString("FreeTrial", resourceCulture);
            }
        }
        
        internal static string FromNumberBottomText {
            get {
                return ResourceManager.GetString("FromNumberBottomText", resourceCulture);
            }
        }
        
        internal static string FromNumberPlaceholder {
            get {
                return ResourceManager.GetString("FromNumberPlaceholder", resourceCulture);
            }
        }
        
        internal static string FullBody {
            get {
                return ResourceManager.GetString("FullBody", resourceCulture);
            }
        }
        
        internal static string FullScreen {
            get {
                return ResourceManager.GetString("FullScreen", resourceCulture);
            }
        }
        
        internal static string Gallery {
            get {
                return ResourceManager.GetString("Gallery", resourceCulture);
            }
        }
        
        internal static string GalleryBgDesc {
            get {
                return ResourceManager.GetString("GalleryBgDesc", resourceCulture);
            }
        }
        
        internal static string GalleryButton {
            get {
                return ResourceManager.GetString("GalleryButton", resourceCulture);
            }
        }
        
        internal static string GalleryButtonDescWelcome {
            get {
                return ResourceManager.GetString("GalleryButtonDescWelcome", resourceCulture);
            }
        }
        
        internal static string GalleryDesc {
            get {
                return ResourceManager.GetString("GalleryDesc", resourceCulture);
            }
        }
        
        internal static string GalleryNamePlaceholder {
            get {
                return ResourceManager.GetString("GalleryNamePlaceholder", resourceCulture);
            }
        }
        
        internal static string GalleryOrientation {
            get {
                return ResourceManager.GetString("GalleryOrientation", resourceCulture);
            }
        }
        
        internal static string GalleryPage {
            get {
                return ResourceManager.GetString("GalleryPage", resourceCulture);
            }
        }
        
        internal static string GalleryPageDesc {
            get {
                return ResourceManager.GetString("GalleryPageDesc", resourceCulture);
            }
        }
        
        internal static string GalleryScreenBackground {
            get {
                return ResourceManager.GetString("GalleryScreenBackground", resourceCulture);
            }
        }
        
        internal static string GalleryScreenBackgroundDesc {
            get {
                return ResourceManager.GetString("GalleryScreenBackgroundDesc", resourceCulture);
            }
        }
        
        internal static string GalleryTitle {
            get {
                return ResourceManager.GetString("GalleryTitle", resourceCulture);
            }
        }
        
        internal static string GalleryURL {
            get {
                return ResourceManager.GetString("GalleryURL", resourceCulture);
            }
        }
        
        internal static string Gaming {
            get {
                return ResourceManager.GetString("Gaming", resourceCulture);
            }
        }
        
        internal static string GenderDetection {
            get {
                return ResourceManager.GetString("GenderDetection", resourceCulture);
            }
        }
        
        internal static string GenderDetectionDesc {
            get {
                return ResourceManager.GetString("GenderDetectionDesc", resourceCulture);
            }
        }
        
        internal static string GenderDetectionHint {
            get {
                return ResourceManager.GetString("GenderDetectionHint", resourceCulture);
            }
        }
        
        internal static string GenderDetectionSwitchDesc {
            get {
                return ResourceManager.GetString("GenderDetectionSwitchDesc", resourceCulture);
            }
        }
        
        internal static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        internal static string GeneralSettings {
            get {
                return ResourceManager.GetString("GeneralSettings", resourceCulture);
            }
        }
        
        internal static string GeneralTexts {
            get {
                return ResourceManager.GetString("GeneralTexts", resourceCulture);
            }
        }
        
        internal static string GeneralTextsDesc {
            get {
                return ResourceManager.GetString("GeneralTextsDesc", resourceCulture);
            }
        }
        
        internal static string Generating {
            get {
                return ResourceManager.GetString("Generating", resourceCulture);
            }
        }
        
        internal static string GenerativeImagePrompt {
            get {
                return ResourceManager.GetString("GenerativeImagePrompt", resourceCulture);
            }
        }
        
        internal static string GenerativeImagePromptDesc {
            get {
                return ResourceManager.GetString("GenerativeImagePromptDesc", resourceCulture);
            }
        }
        
        internal static string GenerativeImagePromptPlaceholder {
            get {
                return ResourceManager.GetString("GenerativeImagePromptPlaceholder", resourceCulture);
            }
        }
        
        internal static string GetAccountIdLink {
            get {
                return ResourceManager.GetString("GetAccountIdLink", resourceCulture);
            }
        }
        
        internal static string GetFullAccess {
            get {
                return ResourceManager.GetString("GetFullAccess", resourceCulture);
            }
        }
        
        internal static string GetInstantAccessNow {
            get {
                return ResourceManager.GetString("GetInstantAccessNow", resourceCulture);
            }
        }
        
        internal static string GetSecretKeyLink {
            get {
                return ResourceManager.GetString("GetSecretKeyLink", resourceCulture);
            }
        }
        
        internal static string GetSupport {
            get {
                return ResourceManager.GetString("GetSupport", resourceCulture);
            }
        }
        
        internal static string GetSupportDescription {
            get {
                return ResourceManager.GetString("GetSupportDescription", resourceCulture);
            }
        }
        
        internal static string GIF {
            get {
                return ResourceManager.GetString("GIF", resourceCulture);
            }
        }
        
        internal static string GOBACK {
            get {
                return ResourceManager.GetString("GOBACK", resourceCulture);
            }
        }
        
        internal static string GoBackButton {
            get {
                return ResourceManager.GetString("GoBackButton", resourceCulture);
            }
        }
        
        internal static string GoogleAccountConnected {
            get {
                return ResourceManager.GetString("GoogleAccountConnected", resourceCulture);
            }
        }
        
        internal static string GoogleImageSearch {
            get {
                return ResourceManager.GetString("GoogleImageSearch", resourceCulture);
            }
        }
        
        internal static string GoogleImageSearchDesc {
            get {
                return ResourceManager.GetString("GoogleImageSearchDesc", resourceCulture);
            }
        }
        
        internal static string GoogleSearch {
            get {
                return ResourceManager.GetString("GoogleSearch", resourceCulture);
            }
        }
        
        internal static string GoogleSearchDesc {
            get {
                return ResourceManager.GetString("GoogleSearchDesc", resourceCulture);
            }
        }
        
        internal static string GoPro {
            get {
                return ResourceManager.GetString("GoPro", resourceCulture);
            }
        }
        
        internal static string GotIt {
            get {
                return ResourceManager.GetString("GotIt", resourceCulture);
            }
        }
        
        internal static string Gradient {
            get {
                return ResourceManager.GetString("Gradient", resourceCulture);
            }
        }
        
        internal static string Green {
            get {
                return ResourceManager.GetString("Green", resourceCulture);
            }
        }
        
        internal static string GreenScreen {
            get {
                return ResourceManager.GetString("GreenScreen", resourceCulture);
            }
        }
        
        internal static string Grid {
            get {
                return ResourceManager.GetString("Grid", resourceCulture);
            }
        }
        
        internal static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        internal static string GuestQR {
            get {
                return ResourceManager.GetString("GuestQR", resourceCulture);
            }
        }
        
        internal static string GuestQRDesc {
            get {
                return ResourceManager.GetString("GuestQRDesc", resourceCulture);
            }
        }
        
        internal static string HalfBody {
            get {
                return ResourceManager.GetString("HalfBody", resourceCulture);
            }
        }
        
        internal static string HandTool {
            get {
                return ResourceManager.GetString("HandTool", resourceCulture);
            }
        }
        
        internal static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        internal static string HeightPx {
            get {
                return ResourceManager.GetString("HeightPx", resourceCulture);
            }
        }
        
        internal static string HelpDocumentation {
            get {
                return ResourceManager.GetString("HelpDocumentation", resourceCulture);
            }
        }
        
        internal static string HelpDocumentationDescription {
            get {
                return ResourceManager.GetString("HelpDocumentationDescription", resourceCulture);
            }
        }
        
        internal static string Hexagon {
            get {
                return ResourceManager.GetString("Hexagon", resourceCulture);
            }
        }
        
        internal static string Hidden {
            get {
                return ResourceManager.GetString("Hidden", resourceCulture);
            }
        }
        
        internal static string Horizontal {
            get {
                return ResourceManager.GetString("Horizontal", resourceCulture);
            }
        }
        
        internal static string HorizontalPosition {
            get {
                return ResourceManager.GetString("HorizontalPosition", resourceCulture);
            }
        }
        
        internal static string HorizontalPositionLabel {
            get {
                return ResourceManager.GetString("HorizontalPositionLabel", resourceCulture);
            }
        }
        
        internal static string HorizontalScale {
            get {
                return ResourceManager.GetString("HorizontalScale", resourceCulture);
            }
        }
        
        internal static string HowToAddGallery {
            get {
                return ResourceManager.GetString("HowToAddGallery", resourceCulture);
            }
        }
        
        internal static string HowToStartStep {
            get {
                return ResourceManager.GetString("HowToStartStep", resourceCulture);
            }
        }
        
        internal static string HtmlCopied {
            get {
                return ResourceManager.GetString("HtmlCopied", resourceCulture);
            }
        }
        
        internal static string HtmlCopyFailed {
            get {
                return ResourceManager.GetString("HtmlCopyFailed", resourceCulture);
            }
        }
        
        internal static string HtmlExportFailed {
            get {
                return ResourceManager.GetString("HtmlExportFailed", resourceCulture);
            }
        }
        
        internal static string HtmlFileSaved {
            get {
                return ResourceManager.GetString("HtmlFileSaved", resourceCulture);
            }
        }
        
        internal static string Hundred {
            get {
                return ResourceManager.GetString("Hundred", resourceCulture);
            }
        }
        
        internal static string IconOnly {
            get {
                return ResourceManager.GetString("IconOnly", resourceCulture);
            }
        }
        
        internal static string IDBooth {
            get {
                return ResourceManager.GetString("IDBooth", resourceCulture);
            }
        }
        
        internal static string IDBoothDesc {
            get {
                return ResourceManager.GetString("IDBoothDesc", resourceCulture);
            }
        }
        
        internal static string Image {
            get {
                return ResourceManager.GetString("Image", resourceCulture);
            }
        }
        
        internal static string ImageFileNotFound {
            get {
                return ResourceManager.GetString("ImageFileNotFound", resourceCulture);
            }
        }
        
        internal static string ImageName {
            get {
                return ResourceManager.GetString("ImageName", resourceCulture);
            }
        }
        
        internal static string ImageOrientation {
            get {
                return ResourceManager.GetString("ImageOrientation", resourceCulture);
            }
        }
        
        internal static string Images {
            get {
                return ResourceManager.GetString("Images", resourceCulture);
            }
        }
        
        internal static string ImageSearch {
            get {
                return ResourceManager.GetString("ImageSearch", resourceCulture);
            }
        }
        
        internal static string ImageSearchDesc {
            get {
                return ResourceManager.GetString("ImageSearchDesc", resourceCulture);
            }
        }
        
        internal static string ImageSharpening {
            get {
                return ResourceManager.GetString("ImageSharpening", resourceCulture);
            }
        }
        
        internal static string ImageSharpeningLabel {
            get {
                return ResourceManager.GetString("ImageSharpeningLabel", resourceCulture);
            }
        }
        
        internal static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        internal static string ImportAll {
            get {
                return ResourceManager.GetString("ImportAll", resourceCulture);
            }
        }
        
        internal static string ImportCollection {
            get {
                return ResourceManager.GetString("ImportCollection", resourceCulture);
            }
        }
        
        internal static string Imported {
            get {
                return ResourceManager.GetString("Imported", resourceCulture);
            }
        }
        
        internal static string ImportEventsFromCloud {
            get {
                return ResourceManager.GetString("ImportEventsFromCloud", resourceCulture);
            }
        }
        
        internal static string ImportEventsFromCloudDesc {
            get {
                return ResourceManager.GetString("ImportEventsFromCloudDesc", resourceCulture);
            }
        }
        
        internal static string ImportFromFile {
            get {
                return ResourceManager.GetString("ImportFromFile", resourceCulture);
            }
        }
        
        internal static string Importing {
            get {
                return ResourceManager.GetString("Importing", resourceCulture);
            }
        }
        
        internal static string ImportMediaProgress {
            get {
                return ResourceManager.GetString("ImportMediaProgress", resourceCulture);
            }
        }
        
        internal static string IncorrectPin {
            get {
                return ResourceManager.GetString("IncorrectPin", resourceCulture);
            }
        }
        
        internal static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        internal static string InputPhoto {
            get {
                return ResourceManager.GetString("InputPhoto", resourceCulture);
            }
        }
        
        internal static string InputPhotoDesc {
            get {
                return ResourceManager.GetString("InputPhotoDesc", resourceCulture);
            }
        }
        
        internal static string InsertImage {
            get {
                return ResourceManager.GetString("InsertImage", resourceCulture);
            }
        }
        
        internal static string InsertLink {
            get {
                return ResourceManager.GetString("InsertLink", resourceCulture);
            }
        }
        
        internal static string InsufficientCredits {
            get {
                return ResourceManager.GetString("InsufficientCredits", resourceCulture);
            }
        }
        
        internal static string InteractivePromptOptions {
            get {
                return ResourceManager.GetString("InteractivePromptOptions", resourceCulture);
            }
        }
        
        internal static string InteractivePromptScreenBackground {
            get {
                return ResourceManager.GetString("InteractivePromptScreenBackground", resourceCulture);
            }
        }
        
        internal static string InteractivePromptScreenBackgroundDesc {
            get {
                return ResourceManager.GetString("InteractivePromptScreenBackgroundDesc", resourceCulture);
            }
        }
        
        internal static string Interests {
            get {
                return ResourceManager.GetString("Interests", resourceCulture);
            }
        }
        
        internal static string InternalError {
            get {
                return ResourceManager.GetString("InternalError", resourceCulture);
            }
        }
        
        internal static string InvalidApiKey {
            get {
                return ResourceManager.GetString("InvalidApiKey", resourceCulture);
            }
        }
        
        internal static string InvalidEmailBody {
            get {
                return ResourceManager.GetString("InvalidEmailBody", resourceCulture);
            }
        }
        
        internal static string InvalidEmailSubject {
            get {
                return ResourceManager.GetString("InvalidEmailSubject", resourceCulture);
            }
        }
        
        internal static string InvalidPhoneNumberMessage {
            get {
                return ResourceManager.GetString("InvalidPhoneNumberMessage", resourceCulture);
            }
        }
        
        internal static string InvalidSecretKey {
            get {
                return ResourceManager.GetString("InvalidSecretKey", resourceCulture);
            }
        }
        
        internal static string InvalidSenderEmailAddress {
            get {
                return ResourceManager.GetString("InvalidSenderEmailAddress", resourceCulture);
            }
        }
        
        internal static string InvalidSmtpHostAddress {
            get {
                return ResourceManager.GetString("InvalidSmtpHostAddress", resourceCulture);
            }
        }
        
        internal static string InvalidToEmailAddress {
            get {
                return ResourceManager.GetString("InvalidToEmailAddress", resourceCulture);
            }
        }
        
        internal static string IosCodeTooltip {
            get {
                return ResourceManager.GetString("IosCodeTooltip", resourceCulture);
            }
        }
        
        internal static string IosLoginDesc {
            get {
                return ResourceManager.GetString("IosLoginDesc", resourceCulture);
            }
        }
        
        internal static string ISO {
            get {
                return ResourceManager.GetString("ISO", resourceCulture);
            }
        }
        
        internal static string JsonPrompts {
            get {
                return ResourceManager.GetString("JsonPrompts", resourceCulture);
            }
        }
        
        internal static string JustNow {
            get {
                return ResourceManager.GetString("JustNow", resourceCulture);
            }
        }
        
        internal static string KeepSubscription {
            get {
                return ResourceManager.GetString("KeepSubscription", resourceCulture);
            }
        }
        
        internal static string KeyboardShortcuts {
            get {
                return ResourceManager.GetString("KeyboardShortcuts", resourceCulture);
            }
        }
        
        internal static string KioskMode {
            get {
                return ResourceManager.GetString("KioskMode", resourceCulture);
            }
        }
        
        internal static string KioskModeValidationMessage {
            get {
                return ResourceManager.GetString("KioskModeValidationMessage", resourceCulture);
            }
        }
        
        internal static string KioskTab {
            get {
                return ResourceManager.GetString("KioskTab", resourceCulture);
            }
        }
        
        internal static string Landscape {
            get {
                return ResourceManager.GetString("Landscape", resourceCulture);
            }
        }
        
        internal static string Large {
            get {
                return ResourceManager.GetString("Large", resourceCulture);
            }
        }
        
        internal static string LastSync {
            get {
                return ResourceManager.GetString("LastSync", resourceCulture);
            }
        }
        
        internal static string LatestRender {
            get {
                return ResourceManager.GetString("LatestRender", resourceCulture);
            }
        }
        
        internal static string LatestTestResult {
            get {
                return ResourceManager.GetString("LatestTestResult", resourceCulture);
            }
        }
        
        internal static string LayerCount {
            get {
                return ResourceManager.GetString("LayerCount", resourceCulture);
            }
        }
        
        internal static string Layers {
            get {
                return ResourceManager.GetString("Layers", resourceCulture);
            }
        }
        
        internal static string LayersCountSuffix {
            get {
                return ResourceManager.GetString("LayersCountSuffix", resourceCulture);
            }
        }
        
        internal static string Layout {
            get {
                return ResourceManager.GetString("Layout", resourceCulture);
            }
        }
        
        internal static string LeadAnswer {
            get {
                return ResourceManager.GetString("LeadAnswer", resourceCulture);
            }
        }
        
        internal static string LeadAnswerNoFields {
            get {
                return ResourceManager.GetString("LeadAnswerNoFields", resourceCulture);
            }
        }
        
        internal static string LeadAnswerOutOfRange {
            get {
                return ResourceManager.GetString("LeadAnswerOutOfRange", resourceCulture);
            }
        }
        
        internal static string LeadCapture {
            get {
                return ResourceManager.GetString("LeadCapture", resourceCulture);
            }
        }
        
        internal static string LeadCaptureBgDesc {
            get {
                return ResourceManager.GetString("LeadCaptureBgDesc", resourceCulture);
            }
        }
        
        internal static string LeadCaptureComingSoon {
            get {
                return ResourceManager.GetString("LeadCaptureComingSoon", resourceCulture);
            }
        }
        
        internal static string LeadCaptureTitle {
            get {
                return ResourceManager.GetString("LeadCaptureTitle", resourceCulture);
            }
        }
        
        internal static string LeadCaptureTitleDesc {
            get {
                return ResourceManager.GetString("LeadCaptureTitleDesc", resourceCulture);
            }
        }
        
        internal static string LeadCaptureTitlePlaceholder {
            get {
                return ResourceManager.GetString("LeadCaptureTitlePlaceholder", resourceCulture);
            }
        }
        
        internal static string LeadCaptureValidationMessage {
            get {
                return ResourceManager.GetString("LeadCaptureValidationMessage", resourceCulture);
            }
        }
        
        internal static string LeadForm {
            get {
                return ResourceManager.GetString("LeadForm", resourceCulture);
            }
        }
        
        internal static string LeadFormPlaceholderEmail {
            get {
                return ResourceManager.GetString("LeadFormPlaceholderEmail", resourceCulture);
            }
        }
        
        internal static string LeadFormPlaceholderName {
            get {
                return ResourceManager.GetString("LeadFormPlaceholderName", resourceCulture);
            }
        }
        
        internal static string LeadFormPlaceholderPhone {
            get {
                return ResourceManager.GetString("LeadFormPlaceholderPhone", resourceCulture);
            }
        }
        
        internal static string LeadFormPlaceholderText {
            get {
                return ResourceManager.GetString("LeadFormPlaceholderText", resourceCulture);
            }
        }
        
        internal static string LearnKing {
            get {
                return ResourceManager.GetString("LearnKing", resourceCulture);
            }
        }
        
        internal static string LearnWithKing {
            get {
                return ResourceManager.GetString("LearnWithKing", resourceCulture);
            }
        }
        
        internal static string LearnWithKingSub {
            get {
                return ResourceManager.GetString("LearnWithKingSub", resourceCulture);
            }
        }
        
        internal static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        internal static string LeftAlignment {
            get {
                return ResourceManager.GetString("LeftAlignment", resourceCulture);
            }
        }
        
        internal static string LeftPosition {
            get {
                return ResourceManager.GetString("LeftPosition", resourceCulture);
            }
        }
        
        internal static string LetsGoPay {
            get {
                return ResourceManager.GetString("LetsGoPay", resourceCulture);
            }
        }
        
        internal static string LibraryBadge {
            get {
                return ResourceManager.GetString("LibraryBadge", resourceCulture);
            }
        }
        
        internal static string LicenseIsNotValid {
            get {
                return ResourceManager.GetString("LicenseIsNotValid", resourceCulture);
            }
        }
        
        internal static string LimitExceeded {
            get {
                return ResourceManager.GetString("LimitExceeded", resourceCulture);
            }
        }
        
        internal static string LimitPerEventDescription {
            get {
                return ResourceManager.GetString("LimitPerEventDescription", resourceCulture);
            }
        }
        
        internal static string LimitPerSessionDescription {
            get {
                return ResourceManager.GetString("LimitPerSessionDescription", resourceCulture);
            }
        }
        
        internal static string Linear {
            get {
                return ResourceManager.GetString("Linear", resourceCulture);
            }
        }
        
        internal static string LinkOpenError {
            get {
                return ResourceManager.GetString("LinkOpenError", resourceCulture);
            }
        }
        
        internal static string LinkOpenFailed {
            get {
                return ResourceManager.GetString("LinkOpenFailed", resourceCulture);
            }
        }
        
        internal static string LiveCameraPreview {
            get {
                return ResourceManager.GetString("LiveCameraPreview", resourceCulture);
            }
        }
        
        internal static string LiveCameraPreviewDesc {
            get {
                return ResourceManager.GetString("LiveCameraPreviewDesc", resourceCulture);
            }
        }
        
        internal static string LivePreview {
            get {
                return ResourceManager.GetString("LivePreview", resourceCulture);
            }
        }
        
        internal static string LivePreviewDesc {
            get {
                return ResourceManager.GetString("LivePreviewDesc", resourceCulture);
            }
        }
        
        internal static string LivePreviewOpacity {
            get {
                return ResourceManager.GetString("LivePreviewOpacity", resourceCulture);
            }
        }
        
        internal static string LivePreviewOpacityDesc {
            get {
                return ResourceManager.GetString("LivePreviewOpacityDesc", resourceCulture);
            }
        }
        
        internal static string LoadDefaultSetting {
            get {
                return ResourceManager.GetString("LoadDefaultSetting", resourceCulture);
            }
        }
        
        internal static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        internal static string LoadingContent {
            get {
                return ResourceManager.GetString("LoadingContent", resourceCulture);
            }
        }
        
        internal static string LoadingYourEvent {
            get {
                return ResourceManager.GetString("LoadingYourEvent", resourceCulture);
            }
        }
        
        internal static string LockAspectRatio {
            get {
                return ResourceManager.GetString("LockAspectRatio", resourceCulture);
            }
        }
        
        internal static string Locked {
            get {
                return ResourceManager.GetString("Locked", resourceCulture);
            }
        }
        
        internal static string LoginRequiredForDeletion {
            get {
                return ResourceManager.GetString("LoginRequiredForDeletion", resourceCulture);
            }
        }
        
        internal static string LoginSuccessful {
            get {
                return ResourceManager.GetString("LoginSuccessful", resourceCulture);
            }
        }
        
        internal static string Logo {
            get {
                return ResourceManager.GetString("Logo", resourceCulture);
            }
        }
        
        internal static string LogoDesc {
            get {
                return ResourceManager.GetString("LogoDesc", resourceCulture);
            }
        }
        
        internal static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        internal static string LogoutConfirmationMessage {
            get {
                return ResourceManager.GetString("LogoutConfirmationMessage", resourceCulture);
            }
        }
        
        internal static string MadeByGalriVio {
            get {
                return ResourceManager.GetString("MadeByGalriVio", resourceCulture);
            }
        }
        
        internal static string MainSettings {
            get {
                return ResourceManager.GetString("MainSettings", resourceCulture);
            }
        }
        
        internal static string MainTab {
            get {
                return ResourceManager.GetString("MainTab", resourceCulture);
            }
        }
        
        internal static string MainText {
            get {
                return ResourceManager.GetString("MainText", resourceCulture);
            }
        }
        
        internal static string MainTextColor {
            get {
                return ResourceManager.GetString("MainTextColor", resourceCulture);
            }
        }
        
        internal static string MakeItPublic {
            get {
                return ResourceManager.GetString("MakeItPublic", resourceCulture);
            }
        }
        
        internal static string MakeItPublicDesc {
            get {
                return ResourceManager.GetString("MakeItPublicDesc", resourceCulture);
            }
        }
        
        internal static string MakeItPublicEnableDesc {
            get {
                return ResourceManager.GetString("MakeItPublicEnableDesc", resourceCulture);
            }
        }
        
        internal static string MakePayment {
            get {
                return ResourceManager.GetString("MakePayment", resourceCulture);
            }
        }
        
        internal static string MakePaymentDesc {
            get {
                return ResourceManager.GetString("MakePaymentDesc", resourceCulture);
            }
        }
    }
}
