namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Localization {
    using System;
    
    
    internal partial class SettingsResource {
        
        /// <summary>
        ///   Looks up a localized string similar to Enable personalization for event owner and participants..
        /// </summary>
        internal static string PersonalizationEnableDesc {
            get {
                return ResourceManager.GetString("PersonalizationEnableDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phone.
        /// </summary>
        internal static string PhoneField {
            get {
                return ResourceManager.GetString("PhoneField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phone number.
        /// </summary>
        internal static string PhoneNumberTitle {
            get {
                return ResourceManager.GetString("PhoneNumberTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photo.
        /// </summary>
        internal static string Photo {
            get {
                return ResourceManager.GetString("Photo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photo screen background.
        /// </summary>
        internal static string PhotoLeadFormScreenBackground {
            get {
                return ResourceManager.GetString("PhotoLeadFormScreenBackground", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A background image for the Photo collection/entry screen.
        /// </summary>
        internal static string PhotoLeadFormScreenBackgroundDesc {
            get {
                return ResourceManager.GetString("PhotoLeadFormScreenBackgroundDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure event photo mosaic wall on a page in device or public preview link..
        /// </summary>
        internal static string PhotoMosaicWallDesc {
            get {
                return ResourceManager.GetString("PhotoMosaicWallDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prints Output Format.
        /// </summary>
        internal static string PhotoOutputFormatText {
            get {
                return ResourceManager.GetString("PhotoOutputFormatText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define photo effect templates and behavior for event flow..
        /// </summary>
        internal static string PhotoTemplateDesc {
            get {
                return ResourceManager.GetString("PhotoTemplateDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photo templates.
        /// </summary>
        internal static string PhotoTemplates {
            get {
                return ResourceManager.GetString("PhotoTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure how photo templates are selected and displayed to participants..
        /// </summary>
        internal static string PhotoTemplatesDesc {
            get {
                return ResourceManager.GetString("PhotoTemplatesDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photo Templates Settings.
        /// </summary>
        internal static string PhotoTemplateSettings {
            get {
                return ResourceManager.GetString("PhotoTemplateSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photo templates library.
        /// </summary>
        internal static string PhotoTemplatesLibrary {
            get {
                return ResourceManager.GetString("PhotoTemplatesLibrary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage photo effect templates that are public or downloaded from the store..
        /// </summary>
        internal static string PhotoTemplatesLibraryDesc {
            get {
                return ResourceManager.GetString("PhotoTemplatesLibraryDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Thumbnails.
        /// </summary>
        internal static string PhotoThumbnails {
            get {
                return ResourceManager.GetString("PhotoThumbnails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use background photo thumbnails for templates with a background image..
        /// </summary>
        internal static string PhotoThumbnailsDesc {
            get {
                return ResourceManager.GetString("PhotoThumbnailsDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pick a cover image or video..
        /// </summary>
        internal static string PickCoverMedia {
            get {
                return ResourceManager.GetString("PickCoverMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pick an Image.
        /// </summary>
        internal static string PickImage {
            get {
                return ResourceManager.GetString("PickImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pick a video.
        /// </summary>
        internal static string PickVideo {
            get {
                return ResourceManager.GetString("PickVideo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pick Your Fun.
        /// </summary>
        internal static string PickYourFun {
            get {
                return ResourceManager.GetString("PickYourFun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pill.
        /// </summary>
        internal static string Pill {
            get {
                return ResourceManager.GetString("Pill", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PIN code must be at least 4 characters.
        /// </summary>
        internal static string PinCharactersRequired {
            get {
                return ResourceManager.GetString("PinCharactersRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PIN code.
        /// </summary>
        internal static string PinCodePlaceholder {
            get {
                return ResourceManager.GetString("PinCodePlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PIN code must be 4 digits.
        /// </summary>
        internal static string PinMustBe4Digits {
            get {
                return ResourceManager.GetString("PinMustBe4Digits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PIN code set.
        /// </summary>
        internal static string PinSet {
            get {
                return ResourceManager.GetString("PinSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Play Event.
        /// </summary>
        internal static string PlayEvent {
            get {
                return ResourceManager.GetString("PlayEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Playing Event.
        /// </summary>
        internal static string PlayingEvent {
            get {
                return ResourceManager.GetString("PlayingEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Play list.
        /// </summary>
        internal static string Playlist {
            get {
                return ResourceManager.GetString("Playlist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Popular.
        /// </summary>
        internal static string Popular {
            get {
                return ResourceManager.GetString("Popular", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        internal static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Portrait.
        /// </summary>
        internal static string Portrait {
            get {
                return ResourceManager.GetString("Portrait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pose.
        /// </summary>
        internal static string Pose {
            get {
                return ResourceManager.GetString("Pose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Position size.
        /// </summary>
        internal static string PositionAndSize {
            get {
                return ResourceManager.GetString("PositionAndSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preparing Export.
        /// </summary>
        internal static string PreparingExport {
            get {
                return ResourceManager.GetString("PreparingExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preparing Export....
        /// </summary>
        internal static string PreparingExportDesc {
            get {
                return ResourceManager.GetString("PreparingExportDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preserve aspect ratio.
        /// </summary>
        internal static string PreserveAspect {
            get {
                return ResourceManager.GetString("PreserveAspect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview.
        /// </summary>
        internal static string Preview {
            get {
                return ResourceManager.GetString("Preview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview brightness.
        /// </summary>
        internal static string PreviewBrightness {
            get {
                return ResourceManager.GetString("PreviewBrightness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview brightness level to help guests select images on touchscreen devices..
        /// </summary>
        internal static string PreviewBrightnessDesc {
            get {
                return ResourceManager.GetString("PreviewBrightnessDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generating Preview Image failed.
        /// </summary>
        internal static string PreviewFailed {
            get {
                return ResourceManager.GetString("PreviewFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview flip.
        /// </summary>
        internal static string PreviewFlip {
            get {
                return ResourceManager.GetString("PreviewFlip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview image.
        /// </summary>
        internal static string PreviewImage {
            get {
                return ResourceManager.GetString("PreviewImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview images set.
        /// </summary>
        internal static string PreviewImageSet {
            get {
                return ResourceManager.GetString("PreviewImageSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview micro site.
        /// </summary>
        internal static string PreviewMicroSite {
            get {
                return ResourceManager.GetString("PreviewMicroSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview micro site with cover, steps, and results pages..
        /// </summary>
        internal static string PreviewMicroSiteDesc {
            get {
                return ResourceManager.GetString("PreviewMicroSiteDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Micro site preview verified successfully without any issues..
        /// </summary>
        internal static string PreviewMicroSiteNoEvent {
            get {
                return ResourceManager.GetString("PreviewMicroSiteNoEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Previous.
        /// </summary>
        internal static string Previous {
            get {
                return ResourceManager.GetString("Previous", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Primary.
        /// </summary>
        internal static string Primary {
            get {
                return ResourceManager.GetString("Primary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose which services appear on the welcome screen.
        /// </summary>
        internal static string PrimaryText {
            get {
                return ResourceManager.GetString("PrimaryText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print.
        /// </summary>
        internal static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print & Download.
        /// </summary>
        internal static string PrintDownload {
            get {
                return ResourceManager.GetString("PrintDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printed.
        /// </summary>
        internal static string Printed {
            get {
                return ResourceManager.GetString("Printed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer not available.
        /// </summary>
        internal static string PrinterNotAvailable {
            get {
                return ResourceManager.GetString("PrinterNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer offline.
        /// </summary>
        internal static string PrinterOffline {
            get {
                return ResourceManager.GetString("PrinterOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer settings.
        /// </summary>
        internal static string PrinterSettings {
            get {
                return ResourceManager.GetString("PrinterSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printing.
        /// </summary>
        internal static string Printing {
            get {
                return ResourceManager.GetString("Printing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print Limit Reached....
        /// </summary>
        internal static string PrintLimitReached {
            get {
                return ResourceManager.GetString("PrintLimitReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user tried to print images more than entitlement..
        /// </summary>
        internal static string PrintLimitReachedMessage {
            get {
                return ResourceManager.GetString("PrintLimitReachedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The minimum payment per print..
        /// </summary>
        internal static string PrintMinimumPaymentCount {
            get {
                return ResourceManager.GetString("PrintMinimumPaymentCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only prints.
        /// </summary>
        internal static string PrintOnly {
            get {
                return ResourceManager.GetString("PrintOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Price per print.
        /// </summary>
        internal static string PrintPrice {
            get {
                return ResourceManager.GetString("PrintPrice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prints.
        /// </summary>
        internal static string Prints {
            get {
                return ResourceManager.GetString("Prints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print settings.
        /// </summary>
        internal static string PrintSettings {
            get {
                return ResourceManager.GetString("PrintSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure printing defaults and paper/ink usage limits for the event..
        /// </summary>
        internal static string PrintSettingsDescription {
            get {
                return ResourceManager.GetString("PrintSettingsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processing.
        /// </summary>
        internal static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processing....
        /// </summary>
        internal static string ProcessingDesc {
            get {
                return ResourceManager.GetString("ProcessingDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ai is currently processing your request..
        /// </summary>
        internal static string ProcessingPhoto {
            get {
                return ResourceManager.GetString("ProcessingPhoto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processing payment.
        /// </summary>
        internal static string ProcessingPurchase {
            get {
                return ResourceManager.GetString("ProcessingPurchase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Processing.
        /// </summary>
        internal static string ProcessingSubtitle {
            get {
                return ResourceManager.GetString("ProcessingSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ai is currently processing your video ...
        /// </summary>
        internal static string ProcessingVideo {
            get {
                return ResourceManager.GetString("ProcessingVideo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timeline information of below events is not available locally. Also the host should be responsible to save timelines to the cloud manually..
        /// </summary>
        internal static string ProDesc {
            get {
                return ResourceManager.GetString("ProDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Progress Bar.
        /// </summary>
        internal static string ProgressBar {
            get {
                return ResourceManager.GetString("ProgressBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure the progress bar style and location on the event screens..
        /// </summary>
        internal static string ProgressBarDesc {
            get {
                return ResourceManager.GetString("ProgressBarDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prompt.
        /// </summary>
        internal static string Prompt {
            get {
                return ResourceManager.GetString("Prompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Define the default text guests can use to generate images..
        /// </summary>
        internal static string PromptDesc {
            get {
                return ResourceManager.GetString("PromptDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prompt is empty.Please edit your prompt in order to save changes..
        /// </summary>
        internal static string PromptEmptyMessage {
            get {
                return ResourceManager.GetString("PromptEmptyMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Oops!.
        /// </summary>
        internal static string PromptEmptyTitle {
            get {
                return ResourceManager.GetString("PromptEmptyTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to How to use prompt.
        /// </summary>
        internal static string PromptingDoc {
            get {
                return ResourceManager.GetString("PromptingDoc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type prompt here....
        /// </summary>
        internal static string PromptPlaceholder {
            get {
                return ResourceManager.GetString("PromptPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prompt.
        /// </summary>
        internal static string PromptText {
            get {
                return ResourceManager.GetString("PromptText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Properties.
        /// </summary>
        internal static string Properties {
            get {
                return ResourceManager.GetString("Properties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro plan.
        /// </summary>
        internal static string ProPlan {
            get {
                return ResourceManager.GetString("ProPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pro subscription.
        /// </summary>
        internal static string ProSubscription {
            get {
                return ResourceManager.GetString("ProSubscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rich detail and moderate speed Default quality..
        /// </summary>
        internal static string ProviderDescFlux {
            get {
                return ResourceManager.GetString("ProviderDescFlux", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High quality images with text rendering capabilities Best quality output..
        /// </summary>
        internal static string ProviderDescGptImage2 {
            get {
                return ResourceManager.GetString("ProviderDescGptImage2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High quality with fast generation and character consistency Fastest → Longer request timeouts..
        /// </summary>
        internal static string ProviderDescNanoBanana {
            get {
                return ResourceManager.GetString("ProviderDescNanoBanana", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enhanced Nano Banana with upgraded retrieval accuracy High → Balanced speed and quality vs Nano Banana Pro..
        /// </summary>
        internal static string ProviderDescNanoBanana2 {
            get {
                return ResourceManager.GetString("ProviderDescNanoBanana2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Professional-grade results with higher fidelity Highest quality → Slower generation vs Nano Banana..
        /// </summary>
        internal static string ProviderDescNanoBananaPro {
            get {
                return ResourceManager.GetString("ProviderDescNanoBananaPro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Public Effects.
        /// </summary>
        internal static string PublicEffects {
            get {
                return ResourceManager.GetString("PublicEffects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Purchased.
        /// </summary>
        internal static string Purchased {
            get {
                return ResourceManager.GetString("Purchased", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You can&apos;t remove the purchased package, as the event&apos;s unlocked (Plan is pro or all prompts expired)..
        /// </summary>
        internal static string PurchasedPackageNotDeletable {
            get {
                return ResourceManager.GetString("PurchasedPackageNotDeletable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your device is offline, your purchase will be processed next time networking is available. .
        /// </summary>
        internal static string PurchaseProcessingDelayed {
            get {
                return ResourceManager.GetString("PurchaseProcessingDelayed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Purple.
        /// </summary>
        internal static string Purple {
            get {
                return ResourceManager.GetString("Purple", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Purple Dream.
        /// </summary>
        internal static string PurpleDream {
            get {
                return ResourceManager.GetString("PurpleDream", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR.
        /// </summary>
        internal static string QR {
            get {
                return ResourceManager.GetString("QR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR code background color.
        /// </summary>
        internal static string QRBackgroundColor {
            get {
                return ResourceManager.GetString("QRBackgroundColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR code background.
        /// </summary>
        internal static string QrBG {
            get {
                return ResourceManager.GetString("QrBG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Background color of QR code.
        /// </summary>
        internal static string QrBGColor {
            get {
                return ResourceManager.GetString("QrBGColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR code.
        /// </summary>
        internal static string QRCode {
            get {
                return ResourceManager.GetString("QRCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure the QR code shown for guests to open the event..
        /// </summary>
        internal static string QRCodeDesc {
            get {
                return ResourceManager.GetString("QRCodeDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR code instruction.
        /// </summary>
        internal static string QRInstruction {
            get {
                return ResourceManager.GetString("QRInstruction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR code instruction for guests.... .
        /// </summary>
        internal static string QRInstructionDesc {
            get {
                return ResourceManager.GetString("QRInstructionDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR payments and services that can be redeemed..
        /// </summary>
        internal static string QRPageSubtitle {
            get {
                return ResourceManager.GetString("QRPageSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QRPage Subtitle.
        /// </summary>
        internal static string QRPageSubtitleDesc {
            get {
                return ResourceManager.GetString("QRPageSubtitleDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QRPage Title.
        /// </summary>
        internal static string QRPageTitle {
            get {
                return ResourceManager.GetString("QRPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR Payments.
        /// </summary>
        internal static string QRPayments {
            get {
                return ResourceManager.GetString("QRPayments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR Payment Timeout.
        /// </summary>
        internal static string QrPaymentTimeout {
            get {
                return ResourceManager.GetString("QrPaymentTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QR Timeout (Seconds).
        /// </summary>
        internal static string QrTimeoutPlaceholder {
            get {
                return ResourceManager.GetString("QrTimeoutPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timeout (Seconds).
        /// </summary>
        internal static string QrTimeoutSeconds {
            get {
                return ResourceManager.GetString("QrTimeoutSeconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quality.
        /// </summary>
        internal static string Quality {
            get {
                return ResourceManager.GetString("Quality", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prints output quality. Representing the quality of the .jpg/.png results..
        /// </summary>
        internal static string QualityDescription {
            get {
                return ResourceManager.GetString("QualityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Badge frame element for circle frames. Radial Badge.
        /// </summary>
        internal static string Radial {
            get {
                return ResourceManager.GetString("Radial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Radius.
        /// </summary>
        internal static string Radius {
            get {
                return ResourceManager.GetString("Radius", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rainy.
        /// </summary>
        internal static string Rainy {
            get {
                return ResourceManager.GetString("Rainy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ratio.
        /// </summary>
        internal static string Ratio {
            get {
                return ResourceManager.GetString("Ratio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader Id is not valid..
        /// </summary>
        internal static string ReaderIdInvalid {
            get {
                return ResourceManager.GetString("ReaderIdInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader Id is required..
        /// </summary>
        internal static string ReaderIdRequired {
            get {
                return ResourceManager.GetString("ReaderIdRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to grant permission to the folder specified..
        /// </summary>
        internal static string ReaderNoAccess {
            get {
                return ResourceManager.GetString("ReaderNoAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The specified folder is not found..
        /// </summary>
        internal static string ReaderNotFound {
            get {
                return ResourceManager.GetString("ReaderNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The specified folder is not accessible immediately..
        /// </summary>
        internal static string ReaderOffline {
            get {
                return ResourceManager.GetString("ReaderOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Success! We have successfully saved an empty file in the folder..
        /// </summary>
        internal static string ReaderTestFailed {
            get {
                return ResourceManager.GetString("ReaderTestFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Success! We have successfully saved an empty file in the folder..
        /// </summary>
        internal static string ReaderTestSuccess {
            get {
                return ResourceManager.GetString("ReaderTestSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ready.
        /// </summary>
        internal static string Ready {
            get {
                return ResourceManager.GetString("Ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Realistic.
        /// </summary>
        internal static string Realistic {
            get {
                return ResourceManager.GetString("Realistic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage the apps running on ralronex stations and set the remote station.
        ///The remote station is a virtual machine running a selected app on remote servers, which offers ai FaceSwap app, where users will no longer be restricted to a single ralronex station for facial swapping.
        ///The remote station will be launched the next time applications are launched..
        /// </summary>
        internal static string RealTimeDesc {
            get {
                return ResourceManager.GetString("RealTimeDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recently added.
        /// </summary>
        internal static string RecentlyAdded {
            get {
                return ResourceManager.GetString("RecentlyAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recommended.
        /// </summary>
        internal static string Recommended {
            get {
                return ResourceManager.GetString("Recommended", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recommended Size 640 * 480px or higher.
        /// </summary>
        internal static string RecommendedSize640 {
            get {
                return ResourceManager.GetString("RecommendedSize640", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to   Reconnect.
        /// </summary>
        internal static string Reconnect {
            get {
                return ResourceManager.GetString("Reconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record again.
        /// </summary>
        internal static string RecordAgain {
            get {
                return ResourceManager.GetString("RecordAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rectangle.
        /// </summary>
        internal static string Rectangle {
            get {
                return ResourceManager.GetString("Rectangle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Red.
        /// </summary>
        internal static string Red {
            get {
                return ResourceManager.GetString("Red", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Redo.
        /// </summary>
        internal static string Redo {
            get {
                return ResourceManager.GetString("Redo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Redo the image adjust, given the undo steps.
        /// </summary>
        internal static string RedoTooltip {
            get {
                return ResourceManager.GetString("RedoTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference image.
        /// </summary>
        internal static string ReferenceImage {
            get {
                return ResourceManager.GetString("ReferenceImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The picture will be used to improve render quality..
        /// </summary>
        internal static string ReferenceImageDesc {
            get {
                return ResourceManager.GetString("ReferenceImageDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable using original photos as a reference for AI generation endpoints..
        /// </summary>
        internal static string ReferenceOriginalEnableDesc {
            get {
                return ResourceManager.GetString("ReferenceOriginalEnableDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference original photo.
        /// </summary>
        internal static string ReferenceOriginalPhoto {
            get {
                return ResourceManager.GetString("ReferenceOriginalPhoto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure using guest-submitted original photos as AI reference images..
        /// </summary>
        internal static string ReferenceOriginalPhotoDesc {
            get {
                return ResourceManager.GetString("ReferenceOriginalPhotoDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh.
        /// </summary>
        internal static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to We couldn&apos;t process your refund request. Please contact us!.
        /// </summary>
        internal static string RefundFailed {
            get {
                return ResourceManager.GetString("RefundFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to We have received your refund request, and it will be processed within 1-10 business days. You will receive an email confirmation once the refund has been processed. Thank you very much!.
        /// </summary>
        internal static string RefundRequested {
            get {
                return ResourceManager.GetString("RefundRequested", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control individual stations remotely.
        /// </summary>
        internal static string RemoteControlSupportingText {
            get {
                return ResourceManager.GetString("RemoteControlSupportingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Control.
        /// </summary>
        internal static string RemoteControlTitle {
            get {
                return ResourceManager.GetString("RemoteControlTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote station.
        /// </summary>
        internal static string RemoteStation {
            get {
                return ResourceManager.GetString("RemoteStation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove.
        /// </summary>
        internal static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove all.
        /// </summary>
        internal static string RemoveAll {
            get {
                return ResourceManager.GetString("RemoveAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to remove all effects from this event? This will permanently delete:
        ///
        ///• All locally generated effects
        ///• All prompts and effect images
        ///
        ///Note: Timelines and one-time setup entries (coupons, promoter codes, predefined prints, etc.) will NOT be deleted to preserve data integrity.
        ///
        ///In the end, your app will restart to load the updated library..
        /// </summary>
        internal static string RemoveAllEffectsMessage {
            get {
                return ResourceManager.GetString("RemoveAllEffectsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove All Effects.
        /// </summary>
        internal static string RemoveAllEffectsTitle {
            get {
                return ResourceManager.GetString("RemoveAllEffectsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove cover.
        /// </summary>
        internal static string RemoveCover {
            get {
                return ResourceManager.GetString("RemoveCover", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from event.
        /// </summary>
        internal static string RemovefromEvent {
            get {
                return ResourceManager.GetString("RemovefromEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove preview.
        /// </summary>
        internal static string RemovePreview {
            get {
                return ResourceManager.GetString("RemovePreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rendering.
        /// </summary>
        internal static string Rendering {
            get {
                return ResourceManager.GetString("Rendering", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to AI Audio.
        /// </summary>
        internal static string VideoUseAiAudio {
            get {
                return ResourceManager.GetString("VideoUseAiAudio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Original Audio.
        /// </summary>
        internal static string VideoUseOriginalAudio {
            get {
                return ResourceManager.GetString("VideoUseOriginalAudio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use AI or original audio.
        /// </summary>
        internal static string RenderAudio {
            get {
                return ResourceManager.GetString("RenderAudio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Applies to AI-generated video effects only. If disabled, exports keep original audio and video only..
        /// </summary>
        internal static string RenderAudioDesc {
            get {
                return ResourceManager.GetString("RenderAudioDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Music.
        /// </summary>
        internal static string RenderMusic {
            get {
                return ResourceManager.GetString("RenderMusic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace image.
        /// </summary>
        internal static string ReplaceImage {
            get {
                return ResourceManager.GetString("ReplaceImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Request is not valid.
        /// </summary>
        internal static string RequestIsNotValid {
            get {
                return ResourceManager.GetString("RequestIsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Request Refund.
        /// </summary>
        internal static string RequestRefund {
            get {
                return ResourceManager.GetString("RequestRefund", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to required.
        /// </summary>
        internal static string Required {
            get {
                return ResourceManager.GetString("Required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This field is required..
        /// </summary>
        internal static string RequiredFieldMessage {
            get {
                return ResourceManager.GetString("RequiredFieldMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset.
        /// </summary>
        internal static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset the Capture Screen to its default positions?.
        /// </summary>
        internal static string ResetCaptureConfirm {
            get {
                return ResourceManager.GetString("ResetCaptureConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Revert your cloud subdomain back to a randomly generated one..
        /// </summary>
        internal static string ResetDomainDesc {
            get {
                return ResourceManager.GetString("ResetDomainDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Domain.
        /// </summary>
        internal static string ResetDomainTitle {
            get {
                return ResourceManager.GetString("ResetDomainTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset the Main Screen to its default positions?.
        /// </summary>
        internal static string ResetMainConfirm {
            get {
                return ResourceManager.GetString("ResetMainConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset the Pause Screen to its default positions?.
        /// </summary>
        internal static string ResetPauseConfirm {
            get {
                return ResourceManager.GetString("ResetPauseConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset the Sharing Screen to its default positions?.
        /// </summary>
        internal static string ResetSharingConfirm {
            get {
                return ResourceManager.GetString("ResetSharingConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset to default.
        /// </summary>
        internal static string ResetToDefault {
            get {
                return ResourceManager.GetString("ResetToDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset to defaults.
        /// </summary>
        internal static string ResetToDefaults {
            get {
                return ResourceManager.GetString("ResetToDefaults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset the Welcome Screen to its default positions?.
        /// </summary>
        internal static string ResetWelcomeConfirm {
            get {
                return ResourceManager.GetString("ResetWelcomeConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resolution.
        /// </summary>
        internal static string Resolution {
            get {
                return ResourceManager.GetString("Resolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use 720p~1080p video resolution for best balance between quality and speed..
        /// </summary>
        internal static string ResolutionHint {
            get {
                return ResourceManager.GetString("ResolutionHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore.
        /// </summary>
        internal static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This operation is non-reversible, are you sure you want to continue?.
        /// </summary>
        internal static string RestoreConfirmationMessage {
            get {
                return ResourceManager.GetString("RestoreConfirmationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Confirmation.
        /// </summary>
        internal static string RestoreConfirmationTitle {
            get {
                return ResourceManager.GetString("RestoreConfirmationTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore Default Galleries.
        /// </summary>
        internal static string RestoreDefaultGalleriesTitle {
            get {
                return ResourceManager.GetString("RestoreDefaultGalleriesTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore default gallery.
        /// </summary>
        internal static string RestoreDefaultGallery {
            get {
                return ResourceManager.GetString("RestoreDefaultGallery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This operation will reset all of your default galleries and media in the selected gallery to their original state. 
        ///
        ///Any changes or customizations you have made to the default galleries will be lost. 
        ///
        ///Do you want to proceed?.
        /// </summary>
        internal static string RestoreDefaultGalleryConfirmation {
            get {
                return ResourceManager.GetString("RestoreDefaultGalleryConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore image ratio.
        /// </summary>
        internal static string RestoreImageRatio {
            get {
                return ResourceManager.GetString("RestoreImageRatio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restoring image(s).
        /// </summary>
        internal static string RestoringImages {
            get {
                return ResourceManager.GetString("RestoringImages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flip result photos.
        /// </summary>
        internal static string ResultFlip {
            get {
                return ResourceManager.GetString("ResultFlip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Result photo.
        /// </summary>
        internal static string ResultPhoto {
            get {
                return ResourceManager.GetString("ResultPhoto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure what happens to the originally captured image when the generated result is shown..
        /// </summary>
        internal static string ResultPhotoDesc {
            get {
                return ResourceManager.GetString("ResultPhotoDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Result style.
        /// </summary>
        internal static string ResultStyle {
            get {
                return ResourceManager.GetString("ResultStyle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose how the generation result appears: overlay the original photo or show it side by side with the original..
        /// </summary>
        internal static string ResultStyleDesc {
            get {
                return ResourceManager.GetString("ResultStyleDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retake.
        /// </summary>
        internal static string Retake {
            get {
                return ResourceManager.GetString("Retake", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The text used on the button that lets guests retake a photo.
        /// </summary>
        internal static string RetakeButtonDesc {
            get {
                return ResourceManager.GetString("RetakeButtonDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text on the retake button.
        /// </summary>
        internal static string RetakeButtonTitle {
            get {
                return ResourceManager.GetString("RetakeButtonTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retry.
        /// </summary>
        internal static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reuse.
        /// </summary>
        internal static string Reuse {
            get {
                return ResourceManager.GetString("Reuse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reuse this Event.
        /// </summary>
        internal static string ReuseThisEvent {
            get {
                return ResourceManager.GetString("ReuseThisEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right.
        /// </summary>
        internal static string Right {
            get {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right alignment.
        /// </summary>
        internal static string RightAlignment {
            get {
                return ResourceManager.GetString("RightAlignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right.
        /// </summary>
        internal static string RightPosition {
            get {
                return ResourceManager.GetString("RightPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate.
        /// </summary>
        internal static string Rotate {
            get {
                return ResourceManager.GetString("Rotate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate ninety.
        /// </summary>
        internal static string rotate90 {
            get {
                return ResourceManager.GetString("rotate90", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotation.
        /// </summary>
        internal static string Rotation {
            get {
                return ResourceManager.GetString("Rotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run.
        /// </summary>
        internal static string Run {
            get {
                return ResourceManager.GetString("Run", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run as Photo Booth.
        /// </summary>
        internal static string RunAsPhotoBooth {
            get {
                return ResourceManager.GetString("RunAsPhotoBooth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photo Booth mode.
        /// </summary>
        internal static string RunAsPhotoBoothDesc {
            get {
                return ResourceManager.GetString("RunAsPhotoBoothDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run as Sharing Screen.
        /// </summary>
        internal static string RunAsSharingScreen {
            get {
                return ResourceManager.GetString("RunAsSharingScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sharing Screen mode..
        /// </summary>
        internal static string RunAsSharingScreenDesc {
            get {
                return ResourceManager.GetString("RunAsSharingScreenDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run on start up.
        /// </summary>
        internal static string RunOnStartup {
            get {
                return ResourceManager.GetString("RunOnStartup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatically launch ralronex Station when your computer starts..
        /// </summary>
        internal static string RunOnStartupSubtitle {
            get {
                return ResourceManager.GetString("RunOnStartupSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run the App.
        /// </summary>
        internal static string RunTheApp {
            get {
                return ResourceManager.GetString("RunTheApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Safe Zone.
        /// </summary>
        internal static string SafeZone {
            get {
                return ResourceManager.GetString("SafeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  Save cost 20&amp;#37.
        ///.
        /// </summary>
        internal static string Save20Percent {
            get {
                return ResourceManager.GetString("Save20Percent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save &amp; Close.
        /// </summary>
        internal static string SaveAndClose {
            get {
                return ResourceManager.GetString("SaveAndClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save As New Effect.
        /// </summary>
        internal static string SaveAsNewEffect {
            get {
                return ResourceManager.GetString("SaveAsNewEffect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save changes.
        /// </summary>
        internal static string SaveChanges {
            get {
                return ResourceManager.GetString("SaveChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saved event settings.
        /// </summary>
        internal static string Saved {
            get {
                return ResourceManager.GetString("Saved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save directory.
        /// </summary>
        internal static string SaveDirectory {
            get {
                return ResourceManager.GetString("SaveDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save directory description.
        /// </summary>
        internal static string SaveDirectoryDesc {
            get {
                return ResourceManager.GetString("SaveDirectoryDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Effect.
        /// </summary>
        internal static string SaveEffect {
            get {
                return ResourceManager.GetString("SaveEffect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save error!.
        /// </summary>
        internal static string SaveError {
            get {
                return ResourceManager.GetString("SaveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saving.
        /// </summary>
        internal static string Saving {
            get {
                return ResourceManager.GetString("Saving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Say Cheese.
        /// </summary>
        internal static string SayCheese {
            get {
                return ResourceManager.GetString("SayCheese", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Say Cheese Desc.
        /// </summary>
        internal static string SayCheeseDesc {
            get {
                return ResourceManager.GetString("SayCheeseDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image is downloaded and saved in your current Event&apos;s directory. You can easily share it with your family and friends via QR Code , Airdrop, email or printed it immediately at a printer (if a thermal printer is connected).
        /// </summary>
        internal static string SayCheeseVideo {
            get {
                return ResourceManager.GetString("SayCheeseVideo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scale.
        /// </summary>
        internal static string Scale {
            get {
                return ResourceManager.GetString("Scale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adjust Scale: .
        /// </summary>
        internal static string ScaleLabel {
            get {
                return ResourceManager.GetString("ScaleLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scale.
        /// </summary>
        internal static string ScaleValue {
            get {
                return ResourceManager.GetString("ScaleValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scan to download.
        /// </summary>
        internal static string ScanDownload {
            get {
                return ResourceManager.GetString("ScanDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scene.
        /// </summary>
        internal static string Scene {
            get {
                return ResourceManager.GetString("Scene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Screen design.
        /// </summary>
        internal static string ScreenDesign {
            get {
                return ResourceManager.GetString("ScreenDesign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Easily and visually redesign all of your screens to match your brand..
        /// </summary>
        internal static string ScreenDesignDescription {
            get {
                return ResourceManager.GetString("ScreenDesignDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Screen orientation.
        /// </summary>
        internal static string ScreenOrientation {
            get {
                return ResourceManager.GetString("ScreenOrientation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Display mode: Fullscreen / WindowScreen. Screen orientation lets you set the device orientation. Use Landscape or Portrait to complete events.
        ///
        ///Let us know if anything causes bad user experiences..
        /// </summary>
        internal static string ScreenOrientationDesc {
            get {
                return ResourceManager.GetString("ScreenOrientationDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Screen preview.
        /// </summary>
        internal static string ScreenPreview {
            get {
                return ResourceManager.GetString("ScreenPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identify and easily locate desktop screens remotely. Use this view to pinpoint which physical screen corresponds to each numbered partition. Updates the current playing screens..
        /// </summary>
        internal static string ScreenPreviewDesc {
            get {
                return ResourceManager.GetString("ScreenPreviewDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Screen texts.
        /// </summary>
        internal static string ScreenTexts {
            get {
                return ResourceManager.GetString("ScreenTexts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatically close the application if the user is idle. To further reduce hardware resource consumption when the event stops, the timeout can be overridden by the events plan..
        /// </summary>
        internal static string ScreenTimeOutDesc {
            get {
                return ResourceManager.GetString("ScreenTimeOutDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto close.
        /// </summary>
        internal static string ScreenTimeOutTitle {
            get {
                return ResourceManager.GetString("ScreenTimeOutTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Searching......
        /// </summary>
        internal static string Searching {
            get {
                return ResourceManager.GetString("Searching", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secondary.
        /// </summary>
        internal static string Secondary {
            get {
                return ResourceManager.GetString("Secondary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure services that can be shown on the welcome screen for event payment and entitlement options..
        /// </summary>
        internal static string SecondaryText {
            get {
                return ResourceManager.GetString("SecondaryText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sec.
        /// </summary>
        internal static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter your secret key..
        /// </summary>
        internal static string SecretKeyPlaceholder {
            get {
                return ResourceManager.GetString("SecretKeyPlaceholder", resourceCulture);
            }
        }
    }
}
