using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SharingLibrary.UI.MAUI.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using System.Text.Json;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Extensions;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Event;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.FileManagementLibrary.Enums;
using GalriVio.Client.PaymentLibrary.Enums;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace GalriVio.AiPhotoBoothProClassLibrary.Settings;

/// <summary>
/// Holds the per-event default seeding and the settings that must stay consistent with each other.
/// The constructor subscribes to event switches and to the BoothMode, UIDefaultLogo and
/// ClientLanguage changes.
/// </summary>
public class PhotoBoothSettings
{
    private readonly ICaptureService _cameraService;

    private readonly EventManagementService _eventManagementService;

    private readonly ISettingsService _settingsService;

    private readonly ImageProcessorLocalService _imageService;

    private readonly AudioProcessorLocalService _audioService;

    private readonly ISecureNavigationService _navigation;

    private readonly IVideoProcessorService _videoProcessorService;

    private readonly IUserPreferenceRepository _userPreferenceRepository;

    // Guards the side-effect handler against firing while the booth applies its
    // per-event defaults below.
    private volatile bool _suppressBoothModeSideEffect;

    public bool SharingStationMode { get; set; }

    public bool ShouldShowWelcomePopup { get; set; }

    /// <summary>
    /// Services come from ServiceHelper, so this must be built after the service container is
    /// ready. Subscriptions are made before the key lists are registered.
    /// </summary>
    public PhotoBoothSettings()
    {
        _cameraService = ServiceHelper.GetService<ICaptureService>();
        _eventManagementService = ServiceHelper.GetService<EventManagementService>();
        _settingsService = ServiceHelper.GetService<ISettingsService>();
        _audioService = ServiceHelper.GetService<AudioProcessorLocalService>();
        _imageService = ServiceHelper.GetService<ImageProcessorLocalService>();
        _navigation = ServiceHelper.GetService<ISecureNavigationService>();
        _videoProcessorService = ServiceHelper.GetService<IVideoProcessorService>();
        _userPreferenceRepository = ServiceHelper.GetService<IUserPreferenceRepository>();

        _eventManagementService.CurrentEventChanged += _eventManagementService_CurrentEventChanged;
        _settingsService.SubscribeToSettingChange("BoothMode", OnBoothModeChangedSideEffects);
        _settingsService.SubscribeToSettingChange("UIDefaultLogo", OnDefaultLogoToggleChanged);
        _settingsService.SubscribeToSettingChange("ClientLanguage", OnClientLanguageChanged);

        SetUserPrefSettingsKeys();
        SetUserPrivateSettingsKeys();
    }

    /// <summary>
    /// Booth-mode side effect: when the booth is switched to a 360 or Glambot mode,
    /// force the coherent defaults — auto-trigger on, photo output off, video output on.
    /// Skipped while _suppressBoothModeSideEffect is set.
    /// </summary>
    private void OnBoothModeChangedSideEffects()
    {
        try
        {
            // True only while ApplyDefaultSettingsToEventAsync runs for an event switch. The
            // BoothMode it saves there then leaves the seeded AutoTrigger and output formats
            // alone.
            if (_suppressBoothModeSideEffect) return;
            var mode = _settingsService.GetValue<string>("BoothMode");
            if (mode == BoothMode.Video360.ToString() || mode == BoothMode.Glambot.ToString())
            {
                // These saves are not awaited. The handler returns before they finish, and the
                // catch covers only exceptions thrown synchronously.
                _ = _settingsService.SaveSettingAsync("AutoTrigger", true);
                _ = _settingsService.SaveSettingAsync("PhotoOutputFormatActive", false);
                _ = _settingsService.SaveSettingAsync("VideoOutputFormatActive", true);
            }
        }
        catch (Exception) { /* never fatal */ }
    }

    /// <summary>
    /// Keeps the per-slot default-logo coordinates in step with the
    /// "Use Default Logo" master toggle. Toggle off → persist WelcomeLogoPos /
    /// CaptureLogoPos / SharingLogoPos / PauseLogoPos as -1 (no logo). Toggle
    /// flipping back on → restore 1, but ONLY where a specific slot was -1,
    /// so an admin's explicit per-slot placement is never overwritten.
    /// </summary>
    private void OnDefaultLogoToggleChanged()
    {
        try
        {
            var fs = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
            // A missing UIDefaultLogo entry counts as off.
            bool isOn = fs?.IsToggled == true;
            string[] slotKeys = { "WelcomeLogoPos", "CaptureLogoPos", "SharingLogoPos", "PauseLogoPos" };
            foreach (var key in slotKeys)
            {
                // A slot with no stored value is read as -1. Toggling off then leaves it
                // untouched, and toggling on writes 1 for it.
                int cur = _settingsService.GetValue<int?>(key) ?? -1;
                if (!isOn && cur >= 0)
                {
                    _ = _settingsService.SaveSettingAsync<int>(key, -1);
                }
                else if (isOn && cur < 0)
                {
                    _ = _settingsService.SaveSettingAsync<int>(key, 1);
                }
            }
        }
        catch (Exception) { /* swallow — never fatal */ }
    }

    /// <summary>
    /// Keeps the UI-culture service in step with the event's chosen UI language
    /// whenever the language setting changes, falling back to the detected default.
    /// </summary>
    private void OnClientLanguageChanged()
    {
        try
        {
            var lang = _settingsService.GetValue<string>("ClientLanguage");
            // An empty or whitespace language falls back to the system-locale default.
            if (string.IsNullOrWhiteSpace(lang)) lang = DetectDefaultClientLanguage();
            ContentLocalizationService.Instance.SetLanguage(lang);
        }
        catch { /* swallow — never fatal */ }
    }

    /// <summary>
    /// Default for the printer toggle, derived from the live booth settings: on when
    /// any still output format (photo, GIF, boomerang) is active, off in the
    /// 360 / Glambot video modes.
    /// </summary>
    public bool PrinterEnabledCreationDefault
    {
        get
        {
            // A missing BoothMode counts as ClassicPhoto and a missing photo flag counts as
            // active. A brand-new event therefore defaults to printing on.
            var bm = _settingsService.GetValue<BoothMode?>("BoothMode") ?? BoothMode.Classic;
            bool isVideoMode = bm == BoothMode.Video360 || bm == BoothMode.Glambot;

            bool photo = _settingsService.GetValue<bool?>("PhotoOutputFormatActive") ?? true;
            bool gif = _settingsService.GetValue<bool?>("GifOutputFormatActive") ?? false;
            bool boomerang = _settingsService.GetValue<bool?>("BoomerangOutputFormatActive") ?? false;
            return (photo || gif || boomerang) && !isVideoMode;
        }
    }

    /// <summary>
    /// Variant computed purely from the event-type selection, for when the live
    /// settings don't carry a BoothMode yet. Must stay in sync with
    /// PrinterEnabledCreationDefault above.
    /// </summary>
    private static bool ComputePrinterEnabledDefault(EventTypeSelection t)
    {
        // Video360 is checked before Glambot. When both are selected the result is Video360;
        // either one makes this return false.
        BoothMode bm = t.Video360 ? BoothMode.Video360 : t.Glambot ? BoothMode.Glambot : BoothMode.Classic;
        bool isVideoMode = bm == BoothMode.Video360 || bm == BoothMode.Glambot;
        bool stillish = t.ClassicPhoto || t.Mirror || t.GreenScreen || t.AiFaceSwap || t.AiEffect || t.AiBgRemoval || t.AiVideo;
        bool gif = t.Gif;
        bool video = t.Video360 || t.Glambot;
        // Example: ClassicPhoto + Gif gives true; Video360 + ClassicPhoto gives false.
        return (stillish || gif || video) && !isVideoMode;
    }

    /// <summary>
    /// Keys registered here are treated as user preferences rather than per-event values. Robot,
    /// printer, cutter calibration and camera choices follow the user from event to event.
    /// </summary>
    private void SetUserPrefSettingsKeys()
    {
        _settingsService.SetUserPrefKeys(
        [
            "SelectedRobot",
            "RobotIpAddress1",
            "RobotIpAddress2",
            "RobotIpAddress3",
            "RobotIpAddress4",
            "RobotMovementOffset",
            "SelectedPrinters",
            "PrinterSelected",
            "PixCutMarginMm", "PixCutKnifePressure", "PixCutSmoothingMm", "PixCutCutHoles",
            "PixCutScaleRatio", "PixCutBackgroundThreshold", // machine calibration, preserved across events
            "CameraSelected",
            "CameraSelectedList"
        ]);
    }

    /// <summary>
    /// Credential keys handed to the settings service as user-private.
    /// </summary>
    private void SetUserPrivateSettingsKeys()
    {
        _settingsService.SetUserPrivateKeys(
        [
            "StripeConnect_AccessToken",
            "StripeConnect_RefreshToken",
            "StripeManual_SecretKey",
            "StripeConnect_AccountId",
            "EmailPassword",
            "SmtpPassword",
            "SmsAccessToken",
            "SmsAuthKey"
        ]);
    }
    

    private async void _eventManagementService_CurrentEventChanged(object sender, GalriVio.Client.SettingsLibrary.Models.Entities.EventLocalEntity e)
    {
        if (e == null) return;

        // Empty-event detection is "user-facing" — exclude guest text rows and the
        // ClientLanguage setting. Without this, any event whose only synced rows were
        // guest texts would skip first-use seeding.
        var _guestTexts = ServiceHelper.GetService<GuestTextHub>();
        // "Empty" means fewer than 10 rows after dropping ClientLanguage and guest-text keys.
        // Example: 9 such rows plus 30 guest texts still counts as empty and gets seeded. A null
        // Settings list counts as 0.
        bool _eventIsEmptyOfUserSettings =
            (e.Settings?.Count(x => x.Key != "ClientLanguage" && !(_guestTexts?.IsGuestTextKey(x.Key) ?? false)) ?? 0) < 10;

        // Suppress the BoothMode side-effect across this event's work: the per-event
        // defaults save BoothMode, which would otherwise feed back into
        // OnBoothModeChangedSideEffects and stomp the defaults we set.
        _suppressBoothModeSideEffect = true;
        try
        {
            if (_eventIsEmptyOfUserSettings)
            {
                await ApplyDefaultSettingsToEventAsync(e);
            }
        }
        finally
        {
            _suppressBoothModeSideEffect = false;
        }

        // Reference comparison. If the current event changed while the seeding above was awaited,
        // none of the per-event follow-ups below touch the newer event.
        bool sameEvent = e == _eventManagementService.CurrentEvent;

        // Seed "PrinterEnabled" for the current event when it has no value yet: from the
        // live output formats, or from the event-type selection when no BoothMode is stored.
        if (sameEvent
            && _settingsService.GetValue<bool?>("PrinterEnabled") == null)
        {
            // A stored BoothMode means live formats can be read. Otherwise the event-type
            // selection decides, and with no selection the live getter uses its fallbacks.
            bool printerOn = _settingsService.HasSetting("BoothMode")
                ? PrinterEnabledCreationDefault
                : (e.EventTypeSelection != null
                    ? ComputePrinterEnabledDefault(e.EventTypeSelection) // can't read live BoothMode/formats yet
                    : PrinterEnabledCreationDefault);
            await _settingsService.SaveSettingAsync("PrinterEnabled", printerOn);
        }

        // 1) VideoUseOriginalAudio (replaces AiVideoUseOriginalAudio).
        //    Taken from the legacy value when present. Default true.
        if (sameEvent)
            await BackfillVideoAudioKeyAsync("VideoUseOriginalAudio", "AiVideoUseOriginalAudio", fallback: true);

        // 2) VideoUseAiAudio (replaces AiVideoUseAiAudio). Default false.
        if (sameEvent)
            await BackfillVideoAudioKeyAsync("VideoUseAiAudio", "AiVideoUseAiAudio", fallback: false);

        // 3) Clear the stale sample-image path so it can be seeded again.
        if (sameEvent
            && _settingsService.GetValue<string>("AiSampleTestImagePath") == "img/ai-sample/photobooth-test-photo.jpg")
        {
            await _settingsService.SaveSettingAsync("AiSampleTestImagePath", "");
        }

        // Clear any stale user preferences that were per-event in previous versions.
        try
        {
            if (_userPreferenceRepository.ContainsKey("ClientLanguage"))
                _userPreferenceRepository.Remove("ClientLanguage");
            if (_userPreferenceRepository.ContainsKey("IsQrVisible"))
                _userPreferenceRepository.Remove("IsQrVisible");
            if (_userPreferenceRepository.ContainsKey("IsGalleryVisible"))
                _userPreferenceRepository.Remove("IsGalleryVisible");
        }
        catch { }

        // Store the detected default language when the current event has none.
        if (sameEvent && string.IsNullOrWhiteSpace(_settingsService.GetValue<string>("ClientLanguage")))
            await _settingsService.SaveSettingAsync("ClientLanguage", DetectDefaultClientLanguage());

        // Apply the new event's UI language before the loading overlay is dismissed.
        var lang = _settingsService.GetValue<string>("ClientLanguage");
        if (string.IsNullOrWhiteSpace(lang)) lang = DetectDefaultClientLanguage();
        ContentLocalizationService.Instance.SetLanguage(lang);

        // Queued on the UI thread and not awaited. The handler finishes without waiting for the
        // overlay to close, and only after the language has been applied.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await _navigation.HideOverlayLoading();
        });
    }

    /// <summary>
    /// Compact printable summary of an EventTypeSelection for log lines.
    /// </summary>
    private static string DescribeEventTypes(EventTypeSelection? s)
    {
        if (s == null) return "<null>";
        return $"Classic={s.ClassicPhoto},Gif={s.Gif},Green={s.GreenScreen},360={s.Video360},FaceSwap={s.AiFaceSwap},AiEffect={s.AiEffect},AiVideo={s.AiVideo},BgRemoval={s.AiBgRemoval},Video={s.Video},Glambot={s.Glambot}";
    }

    /// <summary>
    /// Writes <paramref name="key"/> from the legacy <paramref name="legacyKey"/>
    /// value when the new key isn't already set, and deletes the legacy row once
    /// it has been migrated.
    /// </summary>
    private async Task BackfillVideoAudioKeyAsync(string key, string legacyKey, bool fallback)
    {
        try
        {
            // An existing new key wins, and the legacy row is then left in place.
            if (_settingsService.GetValue<bool?>(key) != null) return;
            var legacy = _settingsService.GetValue<bool?>(legacyKey);
            // With no legacy row the fallback is written, so the key is never left null after a
            // successful run.
            await _settingsService.SaveSettingAsync(key, legacy ?? fallback);
            if (legacy != null)
                await _settingsService.RemoveSettingAsync(legacyKey);
        }
        catch (Exception) { /* best-effort; safe to retry on next event change */ }
    }

    private async Task ApplyDefaultSettingsToEventAsync(EventLocalEntity e)
    {
        if (e == null) return;

        var currentEvent = _eventManagementService.CurrentEvent;
        if (currentEvent == null) return;

        // Example: LocalId 7 and EventName "Gala" give C:\MyPhotoBooth\Photos\007-Gala.
        if (OperatingSystem.IsWindows() && string.IsNullOrWhiteSpace(_settingsService.GetValue<string>("SaveDirectory")))
        {
            var basePath = @"C:\MyPhotoBooth\Photos";
            var directoryPath = $@"{basePath}\{e.LocalId:000}-{e.EventName}";
            await _settingsService.SaveSettingAsync("SaveDirectory", directoryPath);
        }

        var eventModeSetting = EventModeSetting.Online;

        // Derive the BoothMode fed into the defaults below from the event's own
        // type selection.
        EventTypeSelection eventTypesForClamp = e.EventTypeSelection
            ?? new EventTypeSelection { ClassicPhoto = true };
        BoothMode clampedBoothMode = BoothMode.Classic; // descending fallback
        if (eventTypesForClamp.Video360)        clampedBoothMode = BoothMode.Video360;
        else if (eventTypesForClamp.Glambot)    clampedBoothMode = BoothMode.Glambot;

        // Copies user preferences into the event first. The ls calls below then keep those values,
        // while lt calls overwrite them.
        await SetUserPrefsAsync();
        // lt always writes, even on a re-seed. ls writes only when the key is absent.
        await lt("EventMode", eventModeSetting.ToString());
        // This save raises the BoothMode change. The caller's suppression flag keeps that from
        // overriding the values below.
        await lt("BoothMode", clampedBoothMode.ToString());
        // First-use flow: a freshly-created event starts at the capture-start step;
        // ls() keeps any flow value already saved.
        await ls("FlowType", FlowType.Single.ToString());
        await lt("AiFaceSwapActive", eventTypesForClamp.AiFaceSwap);
        await lt("AiEffectActive", eventTypesForClamp.AiEffect);
        await lt("AiVideoActive", eventTypesForClamp.AiVideo);
        // Output formats are sized from the event's event-type selection:
        // Images = any still-producing event type, Video / Boomerang / GIF scoped by type.
        bool outputPhoto = eventTypesForClamp.ClassicPhoto || eventTypesForClamp.Mirror
            || eventTypesForClamp.GreenScreen || eventTypesForClamp.AiFaceSwap
            || eventTypesForClamp.AiEffect || eventTypesForClamp.AiBgRemoval
            || eventTypesForClamp.AiVideo;
        bool outputGif = eventTypesForClamp.Gif;
        bool outputVideo = eventTypesForClamp.Video || eventTypesForClamp.Video360
            || eventTypesForClamp.Glambot || eventTypesForClamp.VideoToAiVideo;
        // Boomerang output is enabled only for Video360 and Glambot, the same modes that get
        // auto-trigger.
        bool outputBoomerang = eventTypesForClamp.Video360 || eventTypesForClamp.Glambot;
        await lt("PhotoOutputFormatActive", outputPhoto);
        await lt("GifOutputFormatActive", outputGif);
        await lt("VideoOutputFormatActive", outputVideo);
        await lt("BoomerangOutputFormatActive", outputBoomerang);
        // Auto-trigger is enabled for the boomerang-based modes (Video360 / Glambot)
        // and off for everything else.
        bool is360BoomerangEvent = clampedBoothMode == BoothMode.Video360 || clampedBoothMode == BoothMode.Glambot;
        await lt("AutoTrigger", is360BoomerangEvent);
        await ls("SyncChangesWhileRunning", false, false);
        await ls("VideoSlowMotionActive", false, false);
        await ls("OutputCodec", "h264", false);
        await ls("OutputQualityProfile", "low", false);
        await ls("VideoUseOriginalAudio", false, false);
        await ls("VideoUseAiAudio", false, false);
        await ls("LivePreview", true, false);
        await ls("UseKeyboard", true, false);
        await ls("TouchStartsSession", true, false);
        await ls("SpaceKeyStartsSession", false, false);
        // Always written here, so the PrinterEnabled null check in the event-change handler only
        // seeds events that skipped this method.
        await lt("PrinterEnabled", ComputePrinterEnabledDefault(eventTypesForClamp));
        await ls("PrinterAutoPrintEnabled", false, false);
        await ls("PrinterAutoPrintCount", 1, false);
        await ls("MaxCreditsLimit", 0, false);
        await ls("CaptureLeadTiming", PageTimingOption.AtStartScreen.ToString(), false);
        await ls("IsEmailVisible", false, false);
        await ls("IsSmsVisible", false, false);
        await ls("IsWhatsappVisible", false, false);
        // Forced on every seeding. The same keys are later removed from the user-preference store,
        // so they cannot be carried over.
        await lt("IsQrVisible", true);
        await lt("IsGalleryVisible", false);
        await ls("SharingShowDraw", false, false);
        // Email sharing is off by default.
        await lt("EmailSharingEnabled", false);
        await ls("MicroSiteUploadOriginals", true, alsoUserPref: true);
        await ls("MicroSiteNavigateCommonCapture", true, alsoUserPref: false);
        await ls("PrinterHorizontalScale", 100, false);
        await ls("PrinterVerticalScale", 100, false);
        await ls("PrinterLimitPerEvent", 0, false);
        await ls("PrinterLimitPerSession", 0, false);
        await ls("PrinterWindowMaximum", 0, false);
        await ls("SessionButton", true, false);
        await ls("ButtonLabel", true, false);
        await ls("GalleryButton", true, false);
        await ls("CancelButton", true, false);
        await ls("WelcomeLiveCameraPreview", false, false);
        await ls("IsAdvancedTemplateActive", false, false);
        await ls("HasAdvancedTemplateBeenSaved", false, false);
        await ls("RetakeButton", true, false);
        await ls("IsSharingScreenGalleryVisible", true, false);
        await ls("PauseScreen", true, false);
        await ls("RemoteGuestControlEnabled", true, false);
        await ls("SessionTimeoutEnabled", true, false);
        await ls("TimeInSeconds", 300, false);
        await ls("AutoConfirmTimeout", 3, false);
        await ls("QrPaymentTimeoutSeconds", 120, false);
        await ls("QrPaymentActive", QrPaymentOption.Disabled.ToString(), false);
        await ls("FeaturePricingOption", FeaturePricingOption.PrintDownload.ToString(), false);
        await ls("PricingTimingOption", PageTimingOption.AtStartScreen.ToString(), false);
        await ls("PrintMinimumPaymentCount", 0, false);
        await ls("CardReaderFirst", false, false);
        await ls("WatermarkEnabled", false, false);
        await ls("PaymentCurrency", "USD", false);
        await ls("PaymentProvider", "GalriVio", false);
        await ls("PaymentProviderId", "", false);
        await ls("ButtonAlignment", AlignmentType.BottomCenter.ToString(), false);
        await ls("GalleryButtonAlignment", AlignmentType.CenterRight.ToString(), false);
        await ls("GuestQRAlignment", AlignmentType.TopLeft.ToString(), false);
        await ls("GuestQR", false, false);
        await ls("CountdownTimerSec", 5, false);
        await ls("VideoDuration", 5, false);
        await ls("PreviewBrightness", 0, false);
        await ls("PinCode", "", false);
        await ls("ScreenText", false, false);
        // On Windows the block at the top already stored SaveDirectory, so this only fills it
        // elsewhere. The format matches: 007-Gala.
        await ls("SaveDirectory", @"C:\MyPhotoBooth\Photos\" + e.LocalId.ToString("000") + "-" + e.EventName, false);
        await ls("UIColorsBackground", "#42307D", false);
        await ls("UIColorsPrimary", "#FFFFFF", false);
        await ls("UIColorsSecondary", "#FFFFFF", false);
        await ls("UIColorsButtonText", "#000000", false);
        await ls("UIColorsCountdown", "#7F56D9", false);
        // Event microsite colours.
        await ls("EventMicroSiteBackgroundColor", "#F5F6FA", false);
        await ls("EventMicroSiteMainTextColor", "#47409B", false);
        await ls("EventMicroSiteButtonBGColor", "#487FFF", false);
        await ls("EventMicroSiteQrBGColor", "#F3A740", false);
        await ls("EventMicroSiteButtonTextColor", "#FFFFFF", false);
        await ls("QrInstructionText", "Scan the QR to control the session via your phone", false);
        await ls("EmailSubject", "Your Photo Booth Media", false);
        await ls("EmailProvider", "Gmail", false);

        // Re-imports the bundled track when the stored entry is missing, not audio, or points at
        // an audio record with no local file.
        await lu("RenderMusic", "defaultrendermusic.mp3");

        // The bundled videos are imported but left switched off. The guest flow shows them only
        // after an admin enables them.
        await lw("BeforeCapture", "video1.mp4", alsoUserPref: false, isToggled: false);
        await lw("SayCheeseVideo", "video2.mp4", alsoUserPref: false, isToggled: false);

        await lw("AfterCapture", "video4.mp4", alsoUserPref: false, isToggled: false);

        // Default UI language tracks the installed system locale; anything
        // unsupported falls back to English.
        if (string.IsNullOrWhiteSpace(_settingsService.GetValue<string>("ClientLanguage")))
            await lt("ClientLanguage", DetectDefaultClientLanguage());
        // Feed the UI-culture service so the guest screens render in the newly-seeded language.
        ContentLocalizationService.Instance.SetLanguage(_settingsService.GetValue<string>("ClientLanguage") ?? DetectDefaultClientLanguage());
        await ls("Disclaimer", false, false);
        // The four octets are stored as separate strings; together they read 192.168.5.1, or the
        // address GALRIVIO_ROBOT_IP_ADDRESS gives.
        string[] robotIp = Environment.GetEnvironmentVariable("GALRIVIO_ROBOT_IP_ADDRESS")?.Split('.') is { Length: 4 } octets ? octets : ["192", "168", "5", "1"];
        await ls("RobotIpAddress1", robotIp[0], alsoUserPref: true);
        await ls("RobotIpAddress2", robotIp[1], alsoUserPref: true);
        await ls("RobotIpAddress3", robotIp[2], alsoUserPref: true);
        await ls("RobotIpAddress4", robotIp[3], alsoUserPref: true);
    }

    /// <summary>
    /// Picks the default guest-UI language from the installed system locale.
    /// </summary>
    private static string DetectDefaultClientLanguage() =>
        GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.GuestTextHub.DetectDefaultLanguage();

    private async Task SetUserPrefsAsync()
    {
        // Only carry across user-preference rows (key/value) that the new event hasn't already
        // been given — defaults saved on a first-time visit should not be clobbered on later visits.
        foreach (var kvp in _userPreferenceRepository.GetAll())
        {
            if (!_settingsService.HasSetting(kvp.Key))
            {
                await _settingsService.SaveSettingAsync(kvp.Key, kvp.Value);
            }
        }
    }

    /// <summary>
    /// Writes only when the event has no value for the key. A repeated seed never overrides a
    /// per-event change.
    /// </summary>
    private async Task ls<T>(string key, T value, bool alsoUserPref = false)
    {
        if (!_settingsService.HasSetting(key))
        {
            var prefValue = _userPreferenceRepository.Get(key);

            if (!string.IsNullOrEmpty(prefValue))
            {
                await _settingsService.SaveSettingAsync<string>(key, prefValue);
            }
            else
            {
                await _settingsService.SaveSettingAsync(key,value);
            }
        }
    }

    /// <summary>
    /// Unconditional write, used for values that must match the event type on every seed.
    /// </summary>
    private async Task lt<T>(string key, T value)
    {
        await _settingsService.SaveSettingAsync(key, value);
    }

    private async Task lu(string key, string resourceFileName, bool alsoUserPref = false)
    {
        var isExisting = _settingsService.GetValue<string>(key);

        // A value starting with "[" is a position list, not a media record; leave it alone.
        if (!string.IsNullOrWhiteSpace(isExisting) && isExisting.TrimStart().StartsWith("["))
            return;

        // Reseed when there is no audio entry, or when the audio record it points
        // at no longer exists or has no local file.
        var settingExisting = _settingsService.GetValue<FileSettingEntry>(key);
        bool reseed = settingExisting == null || settingExisting.Type != FileType.Audio;
        // A LocalId of 0 or below skips the lookup, so such an entry is kept as it is.
        if (!reseed && settingExisting!.LocalId > 0)
        {
            var existing = _audioService.GetAudio(settingExisting.LocalId);
            if (existing == null || string.IsNullOrEmpty(existing.LocalPath))
                reseed = true;
        }

        if (reseed)
        {
            // On a failed import nothing is saved, so the next seeding tries again.
            var result = await _audioService.ImportFromResources(resourceFileName);

            if (!result.Success) return;

            var audioLocal = result.Audio;

            var newSetting = new FileSettingEntry()
            {
                Key = key,
                IsToggled = true,
                Type = FileType.Audio,
                LocalId = audioLocal.LocalId,
                CloudId = audioLocal.CloudId
            };

            // The entry is saved now with the CloudId known at import. The handler rewrites it
            // once the upload has finished.
            if (!audioLocal.IsCloudObjectExist)
            {
                //need to change fileformat setting after complete cloud update
                audioLocal.SyncCompleted += (s, e) =>
                {
                    var _key = key;
                    var audio = s as AudioLocalEntity;
                    var existingSetting = _settingsService.GetValue<FileSettingEntry>(_key);

                    // Rewrites only if the key still points at this record, so a track chosen
                    // later is not replaced when the old upload completes.
                    if (existingSetting != null && existingSetting.LocalId == audio.LocalId)
                    {
                        var newMediaSetting = new FileSettingEntry()
                        {
                            Key = _key,
                            IsToggled = true,
                            Type = FileType.Audio,
                            LocalId = audio.LocalId,
                            CloudId = audio.CloudId
                        };

                        _ = _settingsService.SaveSettingAsync(key, newMediaSetting);
                    }
                };
            }

            await _settingsService.SaveSettingAsync(key, newSetting);
        }
    }

    private async Task lv(string key,string resourceFileName,bool alsoUserPref = false)
    {
        var isExisting = _settingsService.GetValue<string>(key);

        // Same position-list guard as for audio. Unlike lu, an existing image entry is never
        // re-imported, even if its file is gone.
        if (!string.IsNullOrWhiteSpace(isExisting) && isExisting.TrimStart().StartsWith("["))
            return;

        if (!_settingsService.HasSetting(key))
        {
            var result = await _imageService.ImportFromResources(resourceFileName);

            // On a failed import the key stays unset, so a later seeding retries.
            if (!result.Success) return;

            var imageLocal = result.Image;

            var newSetting = new FileSettingEntry()
            {
                Key = key,
                IsToggled = true,
                Type = FileType.Image,
                LocalId = imageLocal.LocalId,
                CloudId = imageLocal.CloudId
            };

            if (!imageLocal.IsCloudObjectExist)
            {
                //need to change fileformat setting after complete cloud update
                imageLocal.SyncCompleted += (s, e) =>
                {
                    var _key = key;
                    var image = s as ImageLocalEntity;
                    var existingSetting = _settingsService.GetValue<FileSettingEntry>(_key);

                    // Rewrites only if the key still points at this image; a later replacement
                    // stays.
                    if (existingSetting != null && existingSetting.LocalId == image.LocalId)
                    {
                        var newMediaSetting = new FileSettingEntry()
                        {
                            Key = _key,
                            IsToggled = true,
                            Type = FileType.Image,
                            LocalId = image.LocalId,
                            CloudId = image.CloudId
                        };

                        _ = _settingsService.SaveSettingAsync(key, newMediaSetting);
                    }
                };
            }

            await _settingsService.SaveSettingAsync(key, newSetting);
        }
    }

    private async Task lw(string key,string resourceFileName,bool isToggled = true, bool alsoUserPref = false)
    {
        var isExisting = _settingsService.GetValue<string>(key);

        // Same position-list guard. An existing video entry is kept whatever record it points at.
        if (!string.IsNullOrWhiteSpace(isExisting) && isExisting.TrimStart().StartsWith("["))
            return;

        if (!_settingsService.HasSetting(key))
        {
            var result = await _videoProcessorService.ImportFromResources(resourceFileName);

            if (!result.Success) return;

            var videoLocal = result.Video;

            var newSetting = new FileSettingEntry()
            {
                Key = key,
                IsToggled = isToggled,
                Type = FileType.Video,
                LocalId = videoLocal.LocalId,
                CloudId = videoLocal.CloudId
            };

            if (!videoLocal.IsCloudObjectExist)
            {
                //need to change fileformat setting after complete cloud update
                videoLocal.SyncCompleted += (s, e) =>
                {
                    var _key = key;
                    var video = s as VideoLocalEntity;
                    var existingSetting = _settingsService.GetValue<FileSettingEntry>(_key);

                    if (existingSetting != null && existingSetting.LocalId == video.LocalId)
                    {
                        // Keeps the current toggle rather than the seeded one, so an admin's
                        // on/off change made during the upload survives the rewrite.
                        var newMediaSetting = new FileSettingEntry()
                        {
                            Key = _key,
                            IsToggled = existingSetting.IsToggled,
                            Type = FileType.Video,
                            LocalId = video.LocalId,
                            CloudId = video.CloudId
                        };

                        _ = _settingsService.SaveSettingAsync(key, newMediaSetting);
                    }
                };
            }

            await _settingsService.SaveSettingAsync(key, newSetting);
        }
    }
}
