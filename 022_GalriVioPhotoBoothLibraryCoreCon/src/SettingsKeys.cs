using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.PhotoBoothLibrary.Core.Constants;

/// <summary>
/// Photo booth event setting key constants.
/// </summary>
public static class SettingsKeys
{
    #region Events
    /// <summary>
    /// Photo Booth/Standalone/Shared Mode.
    /// Standalone is KingCam, Shared is Capture + Photobooth
    /// </summary>
    public const string EventMode = "EventMode";

    /// <summary>
    /// Event or Classic photobooth flow.
    /// </summary>
    public const string BoothMode = "BoothMode";

    /// <summary>
    /// Sticker/Template/Both.
    /// </summary>
    [EventSetting(SettingValueType.String)]
    public const string FlowType = "FlowType";

    /// <summary>
    /// AiFaceSwap Enabled/Disabled
    /// </summary>
    [EventSetting(SettingValueType.String)]
    public const string AiFaceSwapActive = "AiFaceSwapActive";

    /// <summary>
    /// AiEffect Enabled/Disabled
    /// </summary>
    [EventSetting(SettingValueType.String)]
    public const string AiEffectActive = "AiEffectActive";

    /// <summary>
    /// AiVideo Enabled/Disabled
    /// </summary>
    [EventSetting(SettingValueType.String)]
    public const string AiVideoActive = "AiVideoActive";

    /// <summary>
    /// AiFaceSwapSurprise Enabled/Disabled.
    /// </summary>
    public const string AiFaceSwapSurpriseActive = "AiFaceSwapSurpriseActive";

    /// <summary>
    /// AiEffectSurprise Enabled/Disabled.
    /// </summary>
    public const string AiEffectSurpriseActive = "AiEffectSurpriseActive";

    /// <summary>
    /// Selected camera device.
    /// </summary>
    public const string CameraSelected = "CameraSelected";

    /// <summary>
    /// Show/Hide Live Camera Preview.
    /// </summary>
    [EventSetting(SettingValueType.String, Default = "true")]
    public const string LivePreview = "LivePreview";

    /// <summary>
    /// Animated V/B only. Single Vid Length.
    /// </summary>
    public const string VideoDuration = "VideoDuration";

    /// <summary>
    /// Live Cam Brightness
    /// </summary>
    public const string PreviewBrightness = "PreviewBrightness";

    /// <summary>Photo output format enabled.</summary>
    public const string PhotoOutputFormatActive = "PhotoOutputFormatActive";

    /// <summary>GIF output format enabled.</summary>
    public const string GifOutputFormatActive = "GifOutputFormatActive";

    /// <summary>Video output format enabled.</summary>
    public const string VideoOutputFormatActive = "VideoOutputFormatActive";

    /// <summary>Boomerang output format enabled.</summary>
    public const string BoomerangOutputFormatActive = "BoomerangOutputFormatActive";

    #endregion

    #region Settings

    /// <summary>Admin PIN code.</summary>
    public const string PinCode = "PinCode";

    /// <summary>Run app on Windows startup.</summary>
    public const string RunOnStartup = "RunOnStartup";

    /// <summary>Keyboard shortcuts enabled.</summary>
    [EventSetting(SettingValueType.String, Default = "true")]
    public const string UseKeyboard = "UseKeyboard";

    /// <summary>Live camera preview on welcome screen.</summary>
    [EventSetting(SettingValueType.Bool, Default = "false")]
    public const string WelcomeLiveCameraPreview = "WelcomeLiveCameraPreview";

    /// <summary>Mirror live preview horizontally.</summary>
    [EventSetting(SettingValueType.String)]
    public const string MirrorLivePreview = "MirrorLivePreview";

    /// <summary>Show session buttons on welcome screen.</summary>
    [EventSetting(
        SettingValueType.Bool,
        ApiEditable = true,
        Group = "Welcome screen",
        Default = "true",
        Description = "Show the session buttons on the welcome screen.")]
    public const string SessionButton = "SessionButton";

    /// <summary>Show button labels on welcome screen.</summary>
    [EventSetting(
        SettingValueType.Bool,
        ApiEditable = true,
        Group = "Welcome screen",
        Description = "Show labels on the welcome screen buttons.")]
    public const string ButtonLabel = "ButtonLabel";

    /// <summary>
    /// Toggles the Gallery/Guest Gallery button on the welcome screen.
    /// 'true/false, Show/Hide'
    /// </summary>
    public const string GalleryButton = "GalleryButton";

    /// <summary>
    /// Toggles the Guest QR Code button on the welcome screen and show the QR Code on every screen the
    /// gallery button is.
    /// </summary>
    public const string GuestQR = "GuestQR";

    /// <summary>Show operator dashboard icon on guest screens.</summary>
    [EventSetting(
        SettingValueType.Bool,
        ApiEditable = true,
        Group = "Kiosk",
        Default = "true",
        Description = "Show the operator dashboard icon on the guest screens.")]
    public const string DashboardIcon = "DashboardIcon";

    /// <summary>Dashboard icon opacity percentage.</summary>
    [EventSetting(
        SettingValueType.DecimalString,
        ApiEditable = true,
        Group = "Kiosk",
        Default = "75",
        Min = 0,
        Max = 100,
        Description = "Opacity of the operator dashboard icon, in percent.")]
    public const string DashboardIconSlider = "DashboardIconSlider";

    /// <summary>Show sharing button.</summary>
    [EventSetting(
        SettingValueType.Bool,
        ApiEditable = true,
        Group = "Sharing screen",
        Description = "Show the sharing button.")]
    public const string SharingButton = "SharingButton";

    /// <summary>
    /// Video to play on welcome screen when idle.  Relative path in admin.
    /// </summary>
    public const string WelcomeScreenAttentionGrabberVideo = "WelcomeScreenAttentionGrabberVideo";

    /// <summary>Whether advanced template mode is active.</summary>
    [EventSetting(SettingValueType.String, Default = "false")]
    public const string IsAdvancedTemplateActive = "IsAdvancedTemplateActive";

    /// <summary>Whether advanced template changes have been saved.</summary>
    [EventSetting(SettingValueType.String, Default = "false")]
    public const string HasAdvancedTemplateBeenSaved = "HasAdvancedTemplateBeenSaved";

    /// <summary>Printer margin top in pixels.</summary>
    [EventSetting(SettingValueType.DecimalString)]
    public const string PrinterMarginTop = "PrinterMarginTop";

    /// <summary>Printer margin bottom in pixels.</summary>
    [EventSetting(SettingValueType.DecimalString)]
    public const string PrinterMarginBottom = "PrinterMarginBottom";

    /// <summary>Printer margin left in pixels.</summary>
    [EventSetting(SettingValueType.DecimalString)]
    public const string PrinterMarginLeft = "PrinterMarginLeft";

    /// <summary>Printer margin right in pixels.</summary>
    [EventSetting(SettingValueType.DecimalString)]
    public const string PrinterMarginRight = "PrinterMarginRight";

    /// <summary>Printer horizontal scale percentage.</summary>
    [EventSetting(SettingValueType.DecimalString, Default = "100")]
    public const string PrinterHorizontalScale = "PrinterHorizontalScale";

    /// <summary>Printer vertical scale percentage.</summary>
    [EventSetting(SettingValueType.DecimalString, Default = "100")]
    public const string PrinterVerticalScale = "PrinterVerticalScale";

    /// <summary>Printer limit per event.</summary>
    public const string PrinterLimitPerEvent = "PrinterLimitPerEvent";

    /// <summary>Printer limit per session.</summary>
    public const string PrinterLimitPerSession = "PrinterLimitPerSession";

    /// <summary>Printer print window maximum count.</summary>
    public const string PrinterWindowMaximum = "PrinterWindowMaximum";

    /// <summary>QR code instruction text.</summary>
    public const string QrInstructionText = "QrInstructionText";

    /// <summary>Live preview fill mode (Fit/Fill).</summary>
    [EventSetting(SettingValueType.Enum, JsonType = "LivePreviewFit")]
    public const string FillScreenOption = "FillScreenOption";

    /// <summary>Welcome screen CTA button alignment (Left/Middle/Right).</summary>
    [EventSetting(SettingValueType.Enum, JsonType = "AlignmentType")]
    public const string ButtonAlignment = "ButtonAlignment";

    /// <summary>Gallery button alignment (Left/Right).</summary>
    [EventSetting(SettingValueType.Enum, JsonType = "AlignmentType")]
    public const string GalleryButtonAlignment = "GalleryButtonAlignment";

    /// <summary>Guest QR alignment (Left/Right).</summary>
    [EventSetting(SettingValueType.Enum, JsonType = "AlignmentType")]
    public const string GuestQRAlignment = "GuestQRAlignment";

    /// <summary>Live camera preview alignment.</summary>
    [EventSetting(SettingValueType.Enum, JsonType = "AlignmentType")]
    public const string LiveCameraPreviewAlignment = "LiveCameraPreviewAlignment";

    /// <summary>Photo button image path.</summary>
    [EventSetting(SettingValueType.File)]
    public const string SessionButtonPhotoIcon = "SessionButtonPhotoIcon";

    /// <summary>GIF button image path.</summary>
    [EventSetting(SettingValueType.File)]
    public const string SessionButtonGifIcon = "SessionButtonGifIcon";

    /// <summary>Video button image path.</summary>
    [EventSetting(SettingValueType.File)]
    public const string SessionButtonVideoIcon = "SessionButtonVideoIcon";

    /// <summary>Boomerang button image path.</summary>
    [EventSetting(SettingValueType.File)]
    public const string SessionButtonBoomerangIcon = "SessionButtonBoomerangIcon";

    /// <summary>Disclaimer screen background image.</summary>
    public const string DisclaimerScreenBackground = "DisclaimerScreenBackground";

    /// <summary>Interactive prompt screen background.</summary>
    [EventSetting(
        SettingValueType.Media,
        Default = "welcomebackground.png",
        JsonType = "object")]
    public const string InteractivePromptScreenBackground = "InteractivePromptScreenBackground";

    /// <summary>Email form visibility.</summary>
    public const string IsEmailVisible = "IsEmailVisible";

    /// <summary>SMS form visibility.</summary>
    public const string IsSmsVisible = "IsSmsVisible";

    /// <summary>Show gallery button on sharing screen.</summary>
    [EventSetting(
        SettingValueType.Bool,
        ApiEditable = true,
        Group = "Sharing screen",
        Default = "true",
        Description = "Show the gallery button on the sharing screen.")]
    public const string IsSharingScreenGalleryVisible = "IsSharingScreenGalleryVisible";

    #endregion

    #region Screen Settings

    /// <summary>Welcome screen background image.</summary>
    public const string WelcomeScreenBackground = "WelcomeScreenBackground";

    /// <summary>Photo lead form screen background image.</summary>
    public const string PhotoLeadFormScreenBackground = "PhotoLeadFormScreenBackground";

    /// <summary>Template page title.</summary>
    public const string TemplatePageTitle = "TemplatePageTitle";

    /// <summary>Template screen background image.</summary>
    public const string TemplateScreenBackground = "TemplateScreenBackground";

    /// <summary>Gallery page title.</summary>
    public const string GalleryPageTitle = "GalleryPageTitle";

    /// <summary>Gallery screen background image.</summary>
    public const string GalleryScreenBackground = "GalleryScreenBackground";

    /// <summary>AI Effect page title.</summary>
    public const string AIEffectPageTitle = "AIEffectPageTitle";

    /// <summary>AI Effect screen background image.</summary>
    public const string AIEffectScreenBackground = "AIEffectScreenBackground";

    /// <summary>AI Video effect screen background image.</summary>
    public const string AIVideoEffectScreenBackground = "AIVideoEffectScreenBackground";

    /// <summary>AI Video page title.</summary>
    public const string AIVideoPageTitle = "AIVideoPageTitle";

    /// <summary>Extra capture screen background image.</summary>
    public const string CaptureScreenExtraBackground = "CaptureScreenExtraBackground";

    /// <summary>Shown Template Frame on Capture Screen</summary>
    public const string CaptureTemplateFramePreview = "CaptureTemplateFramePreview";

    /// <summary>Face Swap Galleries page title.</summary>
	public const string FaceSwapGalleriesPageTitle = "FaceSwapGalleriesPageTitle";

    /// <summary>Face Swap Galleries screen background image.</summary>
    public const string FaceSwapGalleriesScreenBackground = "FaceSwapGalleriesScreenBackground";

    /// <summary>Face Swap page title.</summary>
	public const string FaceSwapPageTitle = "FaceSwapPageTitle";

    /// <summary>Face Swap screen background image.</summary>
    public const string FaceSwapScreenBackground = "FaceSwapScreenBackground";

    /// <summary>Payment screen background image.</summary>
    public const string PaymentScreenBackground = "PaymentScreenBackground";

    /// <summary>Payment title text.</summary>
    public const string PaymentTitleText = "PaymentTitleText";

    /// <summary>Payment subtitle text.</summary>
    public const string PaymentSubtitleText = "PaymentSubtitleText";

    /// <summary>Payment free button text.</summary>
    public const string PaymentFreeButtonText = "PaymentFreeButtonText";

    /// <summary>Payment QR title text.</summary>
    public const string PaymentQRTitleText = "PaymentQRTitleText";

    /// <summary>Payment QR subtitle text.</summary>
    public const string PaymentQRSubtitleText = "PaymentQRSubtitleText";

    /// <summary>Payment pay prefix text.</summary>
    public const string PaymentPayPrefixText = "PaymentPayPrefixText";

    /// <summary>Payment QR instruction text.</summary>
    public const string PaymentQRInstructionText = "PaymentQRInstructionText";

    /// <summary>Payment success title text.</summary>
    public const string PaymentSuccessTitleText = "PaymentSuccessTitleText";

    /// <summary>Payment success subtitle text.</summary>
    public const string PaymentSuccessSubtitleText = "PaymentSuccessSubtitleText";

    /// <summary>Payment success instruction text.</summary>
    public const string PaymentSuccessInstructionText = "PaymentSuccessInstructionText";

    /// <summary>Crop the live preview.</summary>
    public const string CropLivePreview = "CropLivePreview";

    /// <summary>Pause screen title.</summary>
    public const string PauseTitle = "PauseTitle";

    /// <summary>Pause screen message text.</summary>
    public const string PauseText = "PauseText";

    /// <summary>Pause screen content position constant.</summary>
    public const string PauseContentPos = "PauseContentPos";

    /// <summary>Pause screen logo position constant.</summary>
    public const string PauseLogoPos = "PauseLogoPos";

    /// <summary>Pause screen logo size constant.</summary>
    public const string PauseLogoSize = "PauseLogoSize";

    /// <summary>Pause screen background image constant.</summary>
    public const string PauseScreenBackground = "PauseScreenBackground";

    /// <summary>Is pause screen enabled constant.</summary>
    public const string PauseScreen = "PauseScreen";

    /// <summary>Pause screen dash opacity constant.</summary>
    public const string PauseDashOpacity = "PauseDashOpacity";

    /// <summary>Pause screen dash position constant.</summary>
    public const string PauseDashPos = "PauseDashPos";

    /// <summary>Pause screen content alignment constant.</summary>
    public const string PauseContentAlign = "PauseContentAlign";

    /// <summary>Pause screen background opacity constant.</summary>
    public const string PauseBgOpacity = "PauseBgOpacity";

    /// <summary>Sharing screen background constant.</summary>
    public const string SharingScreenBackground = "SharingScreenBackground";

    /// <summary>Sharing screen background opacity constant.</summary>
    public const string SharingBgOpacity = "SharingBgOpacity";

    /// <summary>Sharing screen logo position constant.</summary>
    public const string SharingLogoPos = "SharingLogoPos";

    /// <summary>Sharing screen logo size constant.</summary>
    public const string SharingLogoSize = "SharingLogoSize";

    /// <summary>Sharing screen Return to Landing Page instruction text constant.</summary>
    public const string SharingScreenUseAgain = "SharingScreenUseAgain";

    /// <summary>Sharing screen print instruction text constant.</summary>
    public const string SharingScreenPrint = "SharingScreenPrint";

    /// <summary>Sharing screen Return to Landing Page is enabled constant.</summary>
    public const string SharingShowUseAgain = "SharingShowUseAgain";

    /// <summary>Auto confirm timeout in seconds.</summary>
    public const string AutoConfirmTimeout = "AutoConfirmTimeout";

    /// <summary>Guest language primary language code.</summary>
    public const string ClientLanguage = "ClientLanguage";

    /// <summary>Countdown timer length in seconds.</summary>
    public const string CountdownTimerSec = "CountdownTimerSec";

    /// <summary>F13 key starts a session.</summary>
    public const string F13StartsSession = "F13StartsSession";

    /// <summary>Space key starts a session.</summary>
    public const string SpaceKeyStartsSession = "SpaceKeyStartsSession";

    /// <summary>Can us touch to start a session?</summary>
    public const string TouchStartsSession = "TouchStartsSession";

    /// <summary>Legacy alias for countdown timer length in seconds.</summary>
    public const string TimeInSeconds = "TimeInSeconds";

    /// <summary>Use session timeout?</summary>
    public const string SessionTimeoutEnabled = "SessionTimeoutEnabled";

    /// <summary>Enable video sound?</summary>
    public const string SharingVideoSound = "SharingVideoSound";

    #region Landing Page

    /// <summary>Touch to start text/instructions.</summary>
    public const string TouchToStartText = "TouchToStartText";

    /// <summary>offline text.</summary>
    public const string OfflineText = "OfflineText";

    /// <summary>Processing video text.</summary>
    public const string ProcessingVideoText = "ProcessingVideoText";

    /// <summary>retake button text.</summary>
    public const string RetakeButton = "RetakeButton";

    /// <summary>cancel button text.</summary>
    public const string CancelButton = "CancelButton";

    /// <summary>Live Camera Preview Position.</summary>
    public const string LivePreviewPosition = "LivePreviewPosition";

    /// <summary>Text to show on the "Sharing" option for the SessionButtons and Guest QR Code when the current
    /// output is for Photos.</summary>
    public const string WelcomePhotoText = "WelcomePhotoText";

    /// <summary>Text to show on the "Sharing" option for the SessionButtons and Guest QR Code when the current
    /// output is for GIFs.</summary>
    public const string WelcomeGifText = "WelcomeGifText";

    /// <summary>Text to show on the "Sharing" option for the SessionButtons and Guest QR Code when the current
    /// output is for Videos.</summary>
    public const string WelcomeVideoText = "WelcomeVideoText";

    /// <summary>Text to show on the "Session" option for the SessionButtons and Guest QR Code when the current
    /// output is for Boomerangs.</summary>
    public const string WelcomeBoomerangText = "WelcomeBoomerangText";

    /// <summary>Toggles the behavior of the Live Camera on the welcome screen</summary>
    public const string WelcomeCamFillMode = "WelcomeCamFillMode";

    /// <summary>Toggles if Fullscreen is permitted on the welcome screen preview</summary>
    public const string WelcomeCamFsEnabled = "WelcomeCamFsEnabled";

    /// <summary>Session buttons shape constant.</summary>
    public const string WelcomeSBShape = "WelcomeSBShape";

    /// <summary>Session buttons style constant.</summary>
    public const string WelcomeSBStyle = "WelcomeSBStyle";

    /// <summary>Session buttons position constant.</summary>
    public const string WelcomeSBPos = "WelcomeSBPos";

    /// <summary>Session buttons show labels constant.</summary>
    public const string WelcomeSBShowLabels = "WelcomeSBShowLabels";

    /// <summary>Camera position constant.</summary>
    public const string WelcomeCamPos = "WelcomeCamPos";

    /// <summary>Sessions call to action button size constant.</summary>
    public const string WelcomeCtaSize = "WelcomeCtaSize";

    /// <summary>Sessions call to action button position constant.</summary>
    public const string WelcomeCtaPos = "WelcomeCtaPos";

    /// <summary>Sessions call to action button alignment constant.</summary>
    public const string WelcomeCtaAlign = "WelcomeCtaAlign";

    /// <summary>Camera preview brightness adjustment (-1.0 to 1.0, default 0.0).</summary>
    public const string WelcomeCamExposure = "WelcomeCamExposure";

    /// <summary>Welcome screen background opacity constant.</summary>
    public const string WelcomeBgOpacity = "WelcomeBgOpacity";

    /// <summary>Welcome screen live preview opacity constant.</summary>
    public const string WelcomeLivePreviewOpacity = "WelcomeLivePreviewOpacity";

    /// <summary>Welcome screen dash opacity constant.</summary>
    public const string WelcomeDashOpacity = "WelcomeDashOpacity";

    /// <summary>Welcome screen dash position constant.</summary>
    public const string WelcomeDashPos = "WelcomeDashPos";

    /// <summary>Welcome screen galleries logo position constant.</summary>
    public const string WelcomeLogoPos = "WelcomeLogoPos";

    /// <summary>Welcome screen galleries logo size constant.</summary>
    public const string WelcomeLogoSize = "WelcomeLogoSize";

    /// <summary>Welcome screen galleries position constant.</summary>
    public const string WelcomeGalleryPos = "WelcomeGalleryPos";

    /// <summary>Welcome screen galleries show labels constant.</summary>
    public const string WelcomeGalShowLabels = "WelcomeGalShowLabels";

    /// <summary>Welcome screen galleries size constant.</summary>
    public const string WelcomeGalSize = "WelcomeGalSize";

    /// <summary>Text to show on the Kiosk Next Button.</summary>
    public const string ScreenText = "ScreenText";

    /// <summary>Glambot circle text.</summary>
    public const string GlambotCircleText = "GlambotCircleText";

    /// <summary>Glambot half circle text.</summary>
    public const string GlambotHalfCircleText = "GlambotHalfCircleText";

    /// <summary>Glambot title text.</summary>
    public const string GlambotTitleText = "GlambotTitleText";

    /// <summary>Glambot zigzag text.</summary>
    public const string GlambotZigZagText = "GlambotZigZagText";

    /// <summary>Glambot zoom in text.</summary>
    public const string GlambotZoomInText = "GlambotZoomInText";

    /// <summary>Limit exceeded text.</summary>
    public const string LimitExceededText = "LimitExceededText";

    /// <summary>Sharing screen actions are circles or squares.</summary>
    public const string SharingActionShape = "SharingActionShape";

    /// <summary>Show action descriptions on the sharing screen.</summary>
    public const string SharingShowActionDesc = "SharingShowActionDesc";
	#endregion

    #region Capture Screen

    /// <summary>Capture background opacity.</summary>
    public const string CaptureBgOpacity = "CaptureBgOpacity";

    /// <summary>Capture live preview opacity.</summary>
    public const string CaptureLivePreviewOpacity = "CaptureLivePreviewOpacity";

    /// <summary>Capture dash opacity.</summary>
    public const string CaptureDashOpacity = "CaptureDashOpacity";

    /// <summary>Capture countdown position.</summary>
    public const string CaptureCountdownPos = "CaptureCountdownPos";

    /// <summary>Capture countdown size.</summary>
    public const string CaptureCountdownSize = "CaptureCountdownSize";

    /// <summary>Capture viewport position.</summary>
    public const string CapturePvPos = "CapturePvPos";

    /// <summary>Capture viewport size.</summary>
    public const string CapturePvSize = "CapturePvSize";

    /// <summary>Capture viewport enabled.</summary>
    public const string CapturePvEnabled = "CapturePvEnabled";

    /// <summary>Capture viewport fill mode.</summary>
    public const string CapturePvFillMode = "CapturePvFillMode";

    /// <summary>Capture logo position.</summary>
    public const string CaptureLogoPos = "CaptureLogoPos";

    /// <summary>Capture logo size.</summary>
    public const string CaptureLogoSize = "CaptureLogoSize";

    /// <summary>Capture thumbnails position.</summary>
    public const string CaptureThumbPos = "CaptureThumbPos";

    /// <summary>Capture thumbnails size.</summary>
    public const string CaptureThumbSize = "CaptureThumbSize";

    /// <summary>Capture dash position.</summary>
    public const string CaptureDashPos = "CaptureDashPos";

    /// <summary>Capture cancel button position.</summary>
    public const string CaptureCancelPos = "CaptureCancelPos";

    /// <summary>Thumbnails visibility.</summary>
    public const string Thumbnails = "Thumbnails";

    /// <summary>Thumbnails position.</summary>
    public const string ThumbnailPosition = "ThumbnailPosition";

    #endregion

    #region Sharing Screen

    /// <summary>Sharing screen Done button enabled constant.</summary>
    public const string SharingShowDone = "SharingShowDone";

    /// <summary>Sharing screen Doe button text constant.</summary>
    public const string SharingScreenDone = "SharingScreenDone";

    /// <summary>Sharing screen Draw button enabled constant.</summary>
    public const string SharingShowDraw = "SharingShowDraw";

    /// <summary>Sharing screen Draw button text constant.</summary>
    public const string SharingScreenDraw = "SharingScreenDraw";

    /// <summary>Sharing screen Qr option constant for sharing flow.</summary>
    public const string SharingScreenQr = "SharingScreenQr";

    /// <summary>Sharing screen Email button instruction text constant for sharing flow.</summary>
    public const string SharingScreenEmail = "SharingScreenEmail";

    /// <summary>Sharing screen Mobile Share option constant for sharing flow.</summary>
    public const string SharingScreenNativeShare = "SharingScreenNativeShare";

    /// <summary>Sharing screen Draw Save text constant.</summary>
    public const string SharingScreenDrawSave = "SharingScreenDrawSave";

    /// <summary>Sharing screen Draw Cancel text constant.</summary>
    public const string SharingScreenDrawCancel = "SharingScreenDrawCancel";

    /// <summary>Phone number input instructions constant for sharing flow.</summary>
    public const string SharingScreenPhoneNumberTitle = "SharingScreenPhoneNumberTitle";

    /// <summary>Sms button tchat instruction text constant for sharing flow.</summary>
    public const string SharingScreenSms = "SharingScreenSms";

    /// <summary>Sms button send instruction text constant for sharing flow.</summary>
    public const string SharingScreenSend = "SharingScreenSend";

    /// <summary>Scan qr code instruction text constant for sharing flow.</summary>
    public const string SharingScreenScanToDownload = "SharingScreenScanToDownload";

    /// <summary>Whatsapp button instruction text constant for sharing flow.</summary>
    public const string SharingScreenWhatsapp = "SharingScreenWhatsapp";

    /// <summary>IS Qr visible constant for sharing flow.</summary>
    public const string IsQrVisible = "IsQrVisible";

    /// <summary>IS Whatsapp visible constant for sharing flow.</summary>
    public const string IsWhatsappVisible = "IsWhatsappVisible";

    /// <summary>Show Qr description instruction text constant for sharing flow.</summary>
    public const string SharingShowQrDesc = "SharingShowQrDesc";

    /// <summary>Is gallery visible constant for sharing flow.</summary>
    public const string SharingShowGalleryDesc = "SharingShowGalleryDesc";

    /// <summary>Is Sharing option visible constant for sharing flow.</summary>
    public const string SharingShowSharingDesc = "SharingShowSharingDesc";

    /// <summary>Sharing screen progress position constant.</summary>
    public const string SharingProgressPos = "SharingProgressPos";

    /// <summary>Sharing screen result position constant.</summary>
    public const string SharingResultPos = "SharingResultPos";

    /// <summary>Sharing screen result size constant.</summary>
    public const string SharingResultSize = "SharingResultSize";

    /// <summary>Sharing screen galery position constant.</summary>
    public const string SharingGalleryPos = "SharingGalleryPos";

    /// <summary>Sharing screen galery size constant.</summary>
    public const string SharingGallerySize = "SharingGallerySize";

    /// <summary>Sharing screen actions option position constant.</summary>
    public const string SharingActionsPos = "SharingActionsPos";

    /// <summary>Sharing screen sharing option position constant.</summary>
    public const string SharingSharingOptPos = "SharingSharingOptPos";

    /// <summary>Sharing screen qr position constant.</summary>
    public const string SharingQrPos = "SharingQrPos";

    /// <summary>Sharing screen qr size constant.</summary>
    public const string SharingQrSize = "SharingQrSize";

    /// <summary>Sharing screen sharing options are circles or squares constant.</summary>
    public const string SharingSharingShape = "SharingSharingShape";

    /// <summary>Sharing screen background dash opacity constant.</summary>
    public const string SharingDashOpacity = "SharingDashOpacity";

    /// <summary>Sharing screen background dash position constant.</summary>
    public const string SharingDashPos = "SharingDashPos";

    #endregion

    #region Shooting Screen

    /// <summary>
    /// "Say Cheese !" video to play during the capturing screen.
    /// </summary>
    public const string SayCheeseVideo = "SayCheeseVideo";

    /// <summary>
    /// Displays 'Select AI Effect' on the Capture Screen
    /// </summary>
    public const string ShootingScreenSelectAIEffect = "ShootingScreenSelectAIEffect";

    /// <summary>
    /// Displays 'Select FaceSwap' on the Capture Screen
    /// </summary>
    public const string ShootingScreenSelectFaceSwap = "ShootingScreenSelectFaceSwap";

    /// <summary>
    /// Displays 'Select Template' on the Capture Screen
    /// </summary>
    public const string ShootingScreenSelectTemplate = "ShootingScreenSelectTemplate";

    /// <summary>
    /// Displays 'Shoot Again' on the Capture Screen
    /// </summary>
    public const string ShootingScreenShootAgain = "ShootingScreenShootAgain";

    /// <summary>
    /// Displays 'Look at the Camera!' on the Capture Screen
    /// </summary>
    public const string ShootingScreenLookAtCamera = "ShootingScreenLookAtCamera";

    /// <summary>
    /// Displays 'Say Cheese!' on the Capture Screen
    /// </summary>
    public const string ShootingScreenSayCheese = "ShootingScreenSayCheese";

    /// <summary>
    /// Sets text to display on the Capture button to be pressed to stop recording.
    /// 'Continue', 'Stop', 'Stop recording'
    /// </summary>
    public const string ShootingScreenContinue = "ShootingScreenContinue";

    /// <summary>
    /// Displays 'Stop recording' on the Capture Screen
    /// </summary>
    public const string ShootingScreenStopRecording = "ShootingScreenStopRecording";

    /// <summary>
    /// Displays 'Record again' on the Capture Screen
    /// </summary>
    public const string ShootingScreenRecordAgain = "ShootingScreenRecordAgain";

    /// <summary>
    /// Triggers FaceSwap prompt.
    /// 'false', 'camera', 'on'
    /// </summary>
    public const string AutoTrigger = "AutoTrigger";

    /// <summary>
    /// Set the capture phase and whether to use buzzer sound, voice or video.
    /// </summary>
    public const string BeforeCapture = "BeforeCapture";

    /// <summary>
    /// Set the capture phase and whether to use buzzer sound, voice or video.
    /// </summary>
    public const string AfterCapture = "AfterCapture";

    /// <summary>
    /// Image to show on welcome screen as an example.
    /// </summary>
    public const string GeneralGallery = "GeneralGallery";

    /// <summary>
    /// Continue button constants.
    /// </summary>
    public const string GeneralAccept = "GeneralAccept";

    /// <summary>
    /// Cancel/Go Back button constants.
    /// </summary>
    public const string GeneralCancel = "GeneralCancel";

    /// <summary>
    /// Cancel/Go Back button constants.
    /// </summary>
    public const string GeneralDeny = "GeneralDeny";

    /// <summary>
    /// "continue" button where the Go Back or return can be for Gallery, AIEffect, Template screen
    /// </summary>
    public const string GeneralGoBack = "GeneralGoBack";

    /// <summary>
    /// "continue" button where the Skip can be for Gallery, AIEffect, Template screen
    /// </summary>
    public const string GeneralSkip = "GeneralSkip";

    /// <summary>
    /// Print button constants
    /// </summary>
    public const string GeneralSubmit = "GeneralSubmit";

    #endregion

    #region Voice

    /// <summary>Voice guidance enabled.</summary>
    public const string VoiceGuidance = "VoiceGuidance";

    /// <summary>Voice prompt during countdown.</summary>
    public const string VoiceCountdown = "VoiceCountdown";

    /// <summary>Voice prompt after capture.</summary>
    public const string VoiceAfterCapture = "VoiceAfterCapture";

    /// <summary>Voice prompt while processing.</summary>
    public const string VoiceProcessing = "VoiceProcessing";

    /// <summary>Voice prompt after processing.</summary>
    public const string VoiceAfterProcessing = "VoiceAfterProcessing";

    /// <summary>Voice prompt to select an effect.</summary>
    public const string VoiceSelectEffect = "VoiceSelectEffect";

    /// <summary>Voice prompt to make a payment.</summary>
    public const string VoiceMakePayment = "VoiceMakePayment";

    /// <summary>Voice prompt after a successful payment.</summary>
    public const string VoicePaymentSuccessful = "VoicePaymentSuccessful";

    /// <summary>Voice thank you prompt.</summary>
    public const string VoiceThankYou = "VoiceThankYou";

    #endregion

    #endregion

    #region Screen Settings and White Labeling

    /// <summary>
    /// Brand and colour keys for the guest screens. They live in their own nested class, so callers
    /// write SettingsKeys.ScreenSettings.UIColorsTheme. Each stored string matches its member name,
    /// while the sibling WhiteLabeling class maps its members to different MicroSite strings. The
    /// UI keys and the MicroSite keys are therefore separate entries, and writing one colour never
    /// changes the other. None of these constants carries an EventSetting attribute, so they
    /// declare no value type, default, range, group or API editability. Because they are const,
    /// every caller compiles the string into its own assembly. Changing a value here takes effect
    /// in a caller only after that caller is rebuilt. Existing values saved under the old string
    /// are no longer found by the new key. Reading the fields of SettingsKeys by reflection does
    /// not return these members, since they belong to this nested type and must be read from it
    /// directly.
    /// </summary>
    public static class ScreenSettings
    {
        /// <summary>Screen background opacity constant.</summary>
        public const string UIBackgroundOpacity = "UIBackgroundOpacity";
        /// <summary>Background color constant.</summary>
        public const string UIColorsBackground = "UIColorsBackground";
        /// <summary>Button background color constant.</summary>
        public const string UIColorsButtonBG = "UIColorsButtonBG";
        /// <summary>Button text color constant.</summary>
        public const string UIColorsButtonText = "UIColorsButtonText";
        /// <summary>Countdown color constant.</summary>
        public const string UIColorsCountdown = "UIColorsCountdown";
        /// <summary>Primary text color constant.</summary>
        public const string UIColorsPrimary = "UIColorsPrimary";
        /// <summary>Secondary text color constant.</summary>
        public const string UIColorsSecondary = "UIColorsSecondary";
        /// <summary>Theme color constant.</summary>
        public const string UIColorsTheme = "UIColorsTheme";
        /// <summary>Default background constant.</summary>
        public const string UIDefaultBackground = "UIDefaultBackground";
        /// <summary>Default logo constant.</summary>
        public const string UIDefaultLogo = "UIDefaultLogo";
    }

    // NOTE: These are 'white label' values
    public static class WhiteLabeling
    {
        /// <summary>Background color constant.</summary>
        public const string MicrositeColorsBg = "MicroSiteBackgroundColor";
        /// <summary>Primary color hue of the overall theme.</summary>
        public const string MicrositeColorsPrimary = "MicroSiteMainTextColor";
        /// <summary>Secondary color constant.</summary>
        public const string MicrositeColorsSecondary = "MicroSiteSecondaryTextColor";
        /// <summary>Button background color constant.</summary>
        public const string MicrositeColorsButtonBG = "MicroSiteButtonBGColor";
        /// <summary>Button text color constant.</summary>
        public const string MicrositeColorsButtonText = "MicroSiteButtonTextColor";
        /// <summary>Countdown color constant.</summary>
        public const string MicrositeColorsCountdown = "MicroSiteCountdownColor";
    }

    #endregion
}
