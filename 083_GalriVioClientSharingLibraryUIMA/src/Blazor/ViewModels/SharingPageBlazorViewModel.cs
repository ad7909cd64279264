/*
 * Runs a sharing screen that shows a session's rendered result media and offers email, SMS, QR,
 * print, draw, save-to-device, native share and gallery actions around it. The constructor
 * subscribes to session-manager, printer and optional branding events, and Dispose removes those
 * same subscriptions, so each instance has to be disposed when its page goes away. Session events
 * move the screen from a blank placeholder on start, through a loading preview, to the final
 * result, which is cached in _cachedSession with the index on its last media, or to an error
 * overlay on failure. The cloud-ready event builds the QR code. Most reads take _cachedSession
 * first and fall back to the manager's CurrentResult, and the page re-renders whenever
 * StateChanged fires. Layout, color and text properties are read from settings on each get.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.BarcodeLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.EmailServiceLibrary.Models.Entities;
using GalriVio.Client.EmailServiceLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.InAppLibrary.Enums;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.MediaSaveLibrary.UI.MAUI.Services;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Models.Entities;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SharingLibrary.UI.MAUI.Models;
using GalriVio.Client.SmsServiceLibrary.Helpers;
using GalriVio.Client.SmsServiceLibrary.Models.Entities;
using GalriVio.Client.SmsServiceLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.EmailServiceLibrary.Core.Helpers;
using GalriVio.EmailServiceLibrary.Core.Models.Api;
using GalriVio.PrintLibrary.Core.Models;
using GalriVio.PrintLibrary.Core.Models.Dto;
using GalriVio.SmsServiceLibrary.Core.Helpers;
using GalriVio.SmsServiceLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Maui.Storage;
using SkiaSharp;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Talks to its page only through four events: StateChanged to re-render, ShowInputRequested to
/// open an input dialog (email, phone, WhatsApp, QR or print quantity), ShowAlertRequested to show
/// a message, and HideInputRequested to close the dialog after a submit.
/// </summary>
public class SharingPageBlazorViewModel : IDisposable
{
    private readonly BlazorMediaHelperService _mediaHelper;
    private readonly ISharingSession _sessionManager;
    private readonly ISettingsService _settingsService;
    private readonly ISharingPolicy _policy;
    private readonly IGuestTexts _texts;
    private readonly SharingDataInfoService _sharingDataInfoService;
    private readonly ISharingNavigator _appNavManager;
    private readonly PrinterServiceBase _printerService;
    private readonly EmailService _emailService;
    private readonly SmsService _smsService;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoService;
    /// <summary>
    /// Optional; when null, the logo, watermark, save-to-device and native-share paths find no file
    /// and leave their source empty or return early.
    /// </summary>
    private readonly FileTypeMauiMapper? _fileTypeMapper;
    /// <summary>
    /// Optional second media helper, used only to register the logo and watermark files as served
    /// URLs. Result images and videos go through _mediaHelper, whose cache Dispose clears.
    /// </summary>
    private readonly BlazorMediaHelperService? _mediaServer;
	private readonly IBrandingHelper? _branding;
	private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// Index into ResultMedias of the displayed session. A new result sets it to the last media,
    /// and navigation keeps it inside 0..count-1.
    /// </summary>
    private int _currentResultIndex;
    private int _resultCount;
    private bool _isResultVideoVisible;
    /// <summary>
    /// True from session start until a result with media arrives or the session fails. While set,
    /// IsDrawVisible is false and RefreshMediaAsync builds no video stream URL.
    /// </summary>
    private bool _isResultLoadingVisible;
    /// <summary>
    /// Set only when a result, or an original-version preview with media, is available, so
    /// IsPrintVisible stays false during a fresh session's loading phase.
    /// </summary>
    private bool _isResultPrintable;
    private bool _isErrorStatus;
    private string _errorTitleText = string.Empty;
    private string _errorDescText = string.Empty;
    /// <summary>
    /// The completed result currently shown. It is kept even if the manager's CurrentResult moves
    /// on, and is cleared only by a new session start or a failed completion.
    /// </summary>
    private SessionResultEntity? _cachedSession;
    /// <summary>
    /// Together with _currentSessionLocalIdForQr this records which session the current QR belongs
    /// to, so a cloud-ready event for the same session doesn't rebuild it. -1 means no QR yet.
    /// </summary>
    private bool _isSessionQrReady;
    private byte[]? _qrBytes;
	/// <summary>
	/// Local id of the last two-up combine print job submitted. The badge stays visible while it is
	/// set, and OnCombineStatusChanged clears it once that job succeeds, fails or is gone.
	/// </summary>
	private int? _pendingCombineJobLocalId;
	private int _currentSessionLocalIdForQr = -1;
    /// <summary>
    /// The image or video entity whose SyncStatusUpdated event is subscribed. It must be
    /// unsubscribed before it is replaced, which RefreshTrackedMediaEntity and Dispose both do.
    /// </summary>
    private CloudSyncableObject? _trackedMediaEntity;
    /// <summary>
    /// Caps the number of print jobs per submit. With two strips per print, the quantity picker's
    /// maximum doubles to 20.
    /// </summary>
    private const int MaxPrintQuantityPerSubmit = 10;
    /// <summary>
    /// Draw state: the image drawn on, the video target when drawing over a video's cover, the id
    /// of the saved drawing, and its strokes. OpenDrawing resets all four when
    /// _drawStateSessionLocalId no longer matches the viewed session.
    /// </summary>
    private int _drawBaseImageLocalId;
    private int _drawTargetVideoLocalId;
    private int _drawnResultLocalId;
    private string? _drawStrokesJson;
    private int _drawStateSessionLocalId = -1;
    public event Action? StateChanged;
    public event EventHandler<ShowInputGroupEventArgs>? ShowInputRequested;
    public event EventHandler<ShowAlertEventArgs>? ShowAlertRequested;
    public event EventHandler? HideInputRequested;
    public string ResultImageSrc { get; private set; } = string.Empty;
    public string ResultQrImageSrc { get; private set; } = string.Empty;
    public string ResultVideoSrc { get; private set; } = string.Empty;
    public string LogoMediaSrc { get; private set; } = string.Empty;
    public string BackgroundMediaSrc { get; private set; } = BoothBackgroundDefaults.Sample;
    public string WatermarkImageSrc { get; private set; } = string.Empty;
    public string LastBrush { get; set; } = "neon";
    public string LastColor { get; set; } = "#ff2d55";
    public int LastSize { get; set; } = 10;
    /// <summary>
    /// Subscribes before loading media so no event is missed. Only the background and logo are
    /// loaded here; the watermark is loaded in Initialize.
    /// </summary>
    public SharingPageBlazorViewModel(BlazorMediaHelperService mediaHelper, ISharingSession sessionManager,
        ISettingsService settingsService,
        ISharingPolicy policy,
        IGuestTexts texts,
        SharingDataInfoService sharingDataInfoService,
        ISharingNavigator appNavManager,
        PrinterServiceBase printerService,
        EmailService emailService,
        SmsService smsService,
        ImageProcessorLocalService imageService,
        IVideoProcessorService videoService,
		IAppTelemetry telemetry,
		FileTypeMauiMapper? fileTypeMapper = null,
        BlazorMediaHelperService? mediaServer = null,
		IBrandingHelper? branding = null)
    {
        _mediaHelper = mediaHelper;
        _sessionManager = sessionManager;
        _settingsService = settingsService;
        _policy = policy;
        _texts = texts;
        _sharingDataInfoService = sharingDataInfoService;
        _appNavManager = appNavManager;
        _printerService = printerService;
        _emailService = emailService;
        _smsService = smsService;
        _imageService = imageService;
        _videoService = videoService;
		_telemetry = telemetry;
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;
		_branding = branding;
		// Each subscription here has a matching unsubscribe in Dispose; add or remove them in
		// pairs.
		_sessionManager.ResultReady += OnResultRenderCompleted;
        _sessionManager.PreviewReady += OnPreviewRenderCompleted;
        _sessionManager.SessionStarted += OnSessionTemplateSelected;
        _sessionManager.Completed += OnSessionCompleted;
        _sessionManager.CloudReady += OnSessionSyncedToCloud;
        _printerService.CombineStatusChanged += OnCombineStatusChanged;
        _printerService.PrintCountsRefreshed += OnPrintCountsRefreshed;
		if (_branding != null)
			_branding.BrandingChanged += OnBrandingChanged;
		LoadBackgroundMedia();
        LoadLogoMedia();
    }
    /// <summary>
    /// The print counters feed PrintRemainingCountText and the print limits, so a refresh only
    /// needs a re-render, queued onto the main thread.
    /// </summary>
    private void OnPrintCountsRefreshed(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() => StateChanged?.Invoke());
    }
    /// <summary>
    /// Lets the page request a re-render of the action buttons, whose visibility is computed from
    /// settings on each get.
    /// </summary>
    public void RefreshSharingActions()
    {
        MainThread.BeginInvokeOnMainThread(() => StateChanged?.Invoke());
    }
	/// <summary>
	/// LogoMediaSrc is cached, so a branding change has to resolve the logo again before
	/// re-rendering.
	/// </summary>
	private void OnBrandingChanged(object? sender, EventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			LoadLogoMedia();
			StateChanged?.Invoke();
		});
	}
    private void OnCombineStatusChanged(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Checks only the last submitted combine job. A missing job counts as finished, so the
            // badge can't stay stuck on a deleted record.
            if (_pendingCombineJobLocalId.HasValue)
            {
                var job = _printerService.Repository.GetById(_pendingCombineJobLocalId.Value);
                if (job is null || job.JobStatus == PrintJobStatus.Success || job.JobStatus == PrintJobStatus.Failed)
                    _pendingCombineJobLocalId = null;
            }
            StateChanged?.Invoke();
        });
    }
    public bool ShowCombineBadge => _pendingCombineJobLocalId.HasValue;
    /// <summary>
    /// Shows the printing label while the printer service is combine-printing, otherwise how many
    /// halves are queued, e.g. "1/2" with one pending.
    /// </summary>
    public string CombineBadgeText
        => _printerService.IsCombinePrinting
            ? GetText("SharingButtonPrinting", _texts.Get("Printing"))
            : $"{_printerService.PendingCombineCount}/2";
    public bool IsResultLoadingVisible => _isResultLoadingVisible;
    public bool IsResultVideoVisible => _isResultVideoVisible;
    /// <summary>
    /// With 3 results and index 2 this is false (2 &lt; 2 fails); with a single result neither
    /// arrow shows.
    /// </summary>
    public bool IsNavigateNextVisible => _resultCount > 1 && _currentResultIndex < _resultCount - 1;
    public bool IsNavigatePreviousVisible => _resultCount > 1 && _currentResultIndex > 0;
    public int ResultCount => _resultCount;
    public int CurrentResultIndex => _currentResultIndex;

    /// <summary>
    /// Public URL of this session's result page, or null when the session has no cloud object yet.
    /// </summary>
    public string? RemoteShareUrl
    {
        get
        {
            // Any exception from building the URL also yields null, so the page can bind to this
            // without guarding.
            var session = _cachedSession ?? _sessionManager.CurrentResult;
            if (session is null || !session.IsCloudObjectExist) return null;
            try { return session.GetResultPageUrl(); }
            catch { return null; }
        }
    }
    private EventModeSetting EventMode => _settingsService.GetValue<EventModeSetting>("EventMode");
    public bool IsStationMode => _policy.IsKioskStationMode;
    /// <summary>
    /// Hidden in kiosk station mode; elsewhere shown unless RetakeButton is explicitly false.
    /// </summary>
    public bool IsRetakeButton => !_policy.IsKioskStationMode && (_settingsService.GetValue<bool?>("RetakeButton") ?? true);
    /// <summary>
    /// Email and SMS need an explicit true, while native share is on when its setting is unset.
    /// </summary>
    public bool IsEmailVisible => _settingsService.GetValue<bool?>("EmailSharingEnabled")==true;
    public bool IsSmsVisible => _settingsService.GetValue<bool?>("SmsSharingEnabled") == true;
    public bool IsNativeShareVisible => _settingsService.GetValue<bool?>("NativeShareEnabled") ?? true;
	public bool IsSaveToDeviceVisible
		=> !_isErrorStatus && _settingsService.GetValue<bool?>("IsSaveToDeviceVisible") == true;
	public bool IsSavingToDevice { get; private set; }
	public bool IsWhatsappVisible => _settingsService.GetValue<bool>("IsWhatsappVisible");
    /// <summary>
    /// Hidden while the error overlay is up and in offline event mode, and shown by default when
    /// IsQrVisible is unset.
    /// </summary>
    public bool IsQrVisible => !_isErrorStatus && (_settingsService.GetValue<bool?>("IsQrVisible") ?? true) && EventMode !=EventModeSetting.Offline;
    public bool IsSharingOptionsVisible => !_isErrorStatus;
    public bool IsOnlineSharingOptionsVisible => !_isErrorStatus && EventMode != EventModeSetting.Offline;
    public bool IsResultVideoSoundOn => _settingsService.GetValue<bool?>("SharingVideoSound") ?? true;
    public bool IsDrawVisible
    {
        get
        {
            // The cheap state flags are checked first, then the session and navigation
            // capabilities, then the setting, and finally that the current media is an image or
            // video with a positive id.
            if (_isErrorStatus || _isResultLoadingVisible) return false;
            if (!_sessionManager.CanSaveDrawing) return false;
            if (!_appNavManager.CanNavigateTo("drawing")) return false;
            if (_settingsService.GetValue<bool?>("SharingShowDraw") != true) return false;
            return GetCurrentDrawableMediaLocalId() > 0;
        }
    }
    public bool IsErrorStatus => _isErrorStatus;
    public string ErrorTitleText => _errorTitleText;
    public string ErrorDescText => _errorDescText;
    public bool IsPrintVisible
    {
        get
        {
            // The ExcludeFromPrint flag of the media being viewed hides the button per result, so
            // with several results the button can appear and disappear while paging.
            if (!_isResultPrintable) return false;
            // An unset PrinterEnabled setting falls back to the policy default rather than to true
            // or false.
            bool printerEnabled = _settingsService.GetValue<bool?>("PrinterEnabled") ?? _policy.PrinterEnabledByDefault;
            if (!printerEnabled || _sharingDataInfoService.EventPrintLimitExceeded) return false;
            var currentMedia = GetCurrentMedia();
            return !(currentMedia?.ExcludeFromPrint ?? false);
        }
    }
    public bool IsPrintErrorState =>
        !_sharingDataInfoService.PrinterSuitable
        || _sharingDataInfoService.EventPrintLimitExceeded
        || _sharingDataInfoService.SessionAdminLimitExceeded;
    public string PrintErrorMessage
    {
        get
        {
            // Both limit conditions take priority over the offline message, so a limited, offline
            // printer shows the limit text.
            if (_sharingDataInfoService.SessionAdminLimitExceeded || _sharingDataInfoService.EventPrintLimitExceeded)
                return Upper(GetText("LimitExceededText", "LimitExceeded", "Limit Exceeded"));
            if (!_sharingDataInfoService.PrinterSuitable)
                return Upper(GetText("OfflineText", "Offline", "Offline"));
            return string.Empty;
        }
    }
    /// <summary>
    /// With 3 prints left this gives " (3)"; with 0, a negative count, or 100 and above (treated as
    /// effectively unlimited) it gives an empty string.
    /// </summary>
    public string PrintRemainingCountText
        => _sharingDataInfoService.RemainingSessionPrints >= 100 || _sharingDataInfoService.RemainingSessionPrints <= 0
            ? ""
            : $" ({_sharingDataInfoService.RemainingSessionPrints})";
    /// <summary>
    /// In kiosk station mode the same button reads as going back instead of finishing.
    /// </summary>
    public string DoneButtonText
        => !_policy.IsKioskStationMode
            ? Upper(GetText("SharingScreenDone", "Done", "Done"))
            : Upper(GetText("GeneralGoBack", "GoBack", "Go Back"));
    public string UseAgainButtonText => Upper(GetText("SharingScreenUseAgain", "UseAgain", "Use Again"));
    public string DrawButtonText => GetText("SharingScreenDraw", _texts.Get("Draw"));
    public string DrawCancelButtonText => GetText("SharingScreenDrawCancel", _texts.Get("DrawCancel"));
    public string DrawSaveButtonText => GetText("SharingScreenDrawSave", _texts.Get("DrawSave"));
    public string SendButtonText => Upper(GetText("SharingScreenSend", "Send", "Send"));
    public string PrintButtonText => Upper(GetText("SharingScreenPrint", "Print", "Print"));
    public string EmailButtonText => Upper(GetText("SharingScreenEmail", "Email", "Email"));
    public string SmsButtonText => Upper(GetText("SharingScreenSms", "SMS", "SMS"));
    public string WhatsAppButtonText => Upper(GetText("SharingScreenWhatsapp", "WhatsApp", "WhatsApp"));
    public string QRButtonText => Upper(GetText("SharingScreenQr", "QR", "QR"));
    public string ScanToDownloadText => Upper(GetText("SharingScreenScanToDownload", "ScanToDownload", "Scan to Download"));
    public string GalleryText => GetText("GeneralGallery", "Gallery", "Gallery");
    public string NativeShareButtonText => Upper(GetText("SharingScreenNativeShare", "NativeShare", "Share"));
	public string SaveToDeviceButtonText => Upper(GetText("SharingScreenSaveToDevice", "SaveToDevice", "Save"));

    // Shown while the result image/video is still being produced.
    public string ProcessingText => _texts.Get("OutputIsBeingProcessed");
    private string GetText(string settingKey, string fallback)
    {
        // A non-blank setting that isn't a bracketed placeholder wins; otherwise the fallback is
        // returned.
        var value = _settingsService.GetValue<string>(settingKey);
        return string.IsNullOrWhiteSpace(value) || IsMissingKeyPlaceholder(value) ? fallback : value;
    }
    // A missing text key comes back as the key wrapped in brackets (e.g. "[SharingButtonPrint]")
    // instead of null. Treat that as "not found" so the caller falls back to its built-in default.
    private static bool IsMissingKeyPlaceholder(string value)
        => value.Length >= 3 && value[0] == '[' && value[^1] == ']';

    // Three-tier lookup:
    //   1) setting override (e.g. "SharingScreenPrint")
    //   2) guest text keyed by content key (e.g. "Print")
    //   3) caller-supplied English fallback
    private string GetText(string settingKey, string contentKey, string english)
    {
        // A guest text that is blank, a bracketed placeholder, or identical to its key counts as
        // missing. For example, Get("Print") returning "Print" or "[Print]" falls back to the
        // English "Print", and a "SharingScreenPrint" setting, if present, still overrides that.
        var contentText = _texts.Get(contentKey);
        if (string.IsNullOrWhiteSpace(contentText) || IsMissingKeyPlaceholder(contentText) || string.Equals(contentText, contentKey, StringComparison.Ordinal)) contentText = english;
        return GetText(settingKey, contentText);
    }

    // Culture-aware uppercasing so languages like Turkish ('i' → 'İ') are handled correctly.
    // Culture: ClientLanguage, else GuestTextHub.DetectDefaultLanguage, else the invariant culture.
    private string Upper(string text)
    {
        // An unknown culture name falls back to the invariant culture instead of throwing, so a
        // bad ClientLanguage value never breaks button labels.
        if (string.IsNullOrEmpty(text)) return text;
        var lang = _settingsService.GetValue<string>("ClientLanguage");
        if (string.IsNullOrWhiteSpace(lang)) lang = GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.GuestTextHub.DetectDefaultLanguage();
        System.Globalization.CultureInfo culture;
        try { culture = System.Globalization.CultureInfo.GetCultureInfo(lang); }
        catch (System.Globalization.CultureNotFoundException) { culture = System.Globalization.CultureInfo.InvariantCulture; }
        return text.ToUpper(culture);
    }

    public string GalleryMainThumbnailSrc
    {
        get
        {
            // First gallery item ordered ascending by OrderId.
            var item = _sessionManager.EventGallery.OrderBy(x => x.OrderId).FirstOrDefault();
            // Items with a non-positive media id give an empty source; videos show their cover
            // image rather than the video itself.
            if (item == null || item.MediaLocalId <= 0) return string.Empty;
            if (item.MediaType == MediaType.Video)
                return _mediaHelper.GetVideoCoverSrc(item.MediaLocalId);
            return _mediaHelper.GetMediaSrcFullSize(item.MediaLocalId);
        }
    }

    public string GalleryBackThumbnailSrc
    {
        get
        {
            // Second gallery item ordered ascending by OrderId; empty when the gallery has fewer than 2 items.
            var ordered = _sessionManager.EventGallery.OrderBy(x => x.OrderId).ToList();
            // Sorting the whole gallery on each get keeps this consistent with
            // GalleryMainThumbnailSrc, which takes index 0 of the same order.
            if (ordered == null || ordered.Count < 2) return string.Empty;
            var item = ordered[1];
            if (item.MediaLocalId <= 0) return string.Empty;
            if (item.MediaType == MediaType.Video)
                return _mediaHelper.GetVideoCoverSrc(item.MediaLocalId);
            return _mediaHelper.GetMediaSrcFullSize(item.MediaLocalId);
        }
    }

    /// <summary>
    /// Counts only items with a real media id, matching the checks in the two thumbnail getters.
    /// </summary>
    public bool HasGalleryItems => _sessionManager.EventGallery.Any(x => x.MediaLocalId > 0);
    public int ActionsPos => _settingsService.GetValue<int?>("SharingActionsPos") ?? 0;
    public int LogoPos => _settingsService.GetValue<int?>("SharingLogoPos") ?? -1;
    /// <summary>
    /// ResultPos is a cell of a 3x3 grid, read row by row from 0 to 8; the default 4 is the center
    /// cell.
    /// </summary>
    public int ResultPos => _settingsService.GetValue<int?>("SharingResultPos") ?? 4;
    public string ResultSize => _settingsService.GetValue<string>("SharingResultSize") ?? "Large";
    public int SharingOptPos => _settingsService.GetValue<int?>("SharingSharingOptPos") ?? 2;
    public bool ShowSharingDesc => _settingsService.GetValue<bool?>("SharingShowSharingDesc") ?? true;
    public string SharingShape => _settingsService.GetValue<string>("SharingSharingShape") ?? "Square";
    public bool ShowActionDesc => _settingsService.GetValue<bool?>("SharingShowActionDesc") ?? true;
    public string ActionShape => _settingsService.GetValue<string>("SharingActionShape") ?? "Square";
    public bool ShowDone => _settingsService.GetValue<bool?>("SharingShowDone") ?? true;
    public bool ShowUseAgain => _settingsService.GetValue<bool?>("SharingShowUseAgain") ?? true;
    // The Use Again button is only meaningful when the session has captures that can be reused.
    public bool HasReusableCaptures
    {
        get
        {
            // The session manager decides first; the captures list is checked only when reuse is
            // allowed at all.
            if (!_sessionManager.CanRetakeWithSameCaptures) return false;
            var session = _cachedSession ?? _sessionManager.CurrentResult;
            var ids = session?.CaptureResultLocalIds;
            // A null list compares as not greater than 0, so it gives false.
            return ids?.Count > 0;
        }
    }
    public int GalleryPos => _settingsService.GetValue<int?>("SharingGalleryPos") ?? 8;
    public string GallerySize => _settingsService.GetValue<string>("SharingGallerySize") ?? "Large";
    public bool ShowGalleryDesc => _settingsService.GetValue<bool?>("SharingShowGalleryDesc") ?? true;
    public int QrPos => _settingsService.GetValue<int?>("SharingQrPos") ?? 5;
    public string QrSize => _settingsService.GetValue<string>("SharingQrSize") ?? "Large";
    public bool ShowQrDesc => _settingsService.GetValue<bool?>("SharingShowQrDesc") ?? true;
    public int DashPos => _settingsService.GetValue<int?>("WelcomeDashPos") ?? 7;
    public double DashOpacity
    {
        get
        {
            var raw = _settingsService.GetValue<string>("WelcomeDashOpacity") ?? "100";
            // Only "50" and "25" lower the opacity; "100", any other text, or an unset value gives
            // full opacity.
            return raw switch { "50" => 0.5, "25" => 0.25, _ => 1.0 };
        }
    }
    public int ProgressPos => _settingsService.GetValue<int?>("SharingProgressPos") ?? 6;
    public int LogoSizePxInt
    {
        get
        {
            var raw = _settingsService.GetValue<string>("SharingLogoSize") ?? "Medium";
            // "Medium", unset and any unknown value all map to 44 px.
            return raw switch { "Large" => 60, "Small" => 32, _ => 44 };
        }
    }
    public string LogoSizePx => $"{LogoSizePxInt}px";

    // True when the default logo setting is toggled on.
    public bool LogoEnabled { get; private set; }

    /// <summary>
    /// Every value other than Small and Medium, including the default "Large", gives 60%.
    /// </summary>
    public string ResultWidthPct => ResultSize switch { "Small" => "32%", "Medium" => "42%", _ => "60%" };
    /// <summary>
    /// Column is ResultPos % 3 and row is ResultPos / 3. For example 4 gives center/center, 0 gives
    /// flex-start/flex-start, and 8 gives flex-end/flex-end.
    /// </summary>
    public string ResultFlexJustify => (ResultPos % 3) switch { 0 => "flex-start", 2 => "flex-end", _ => "center" };
    public string ResultFlexAlign => (ResultPos / 3) switch { 0 => "flex-start", 2 => "flex-end", _ => "center" };
    /// <summary>
    /// Only "Large" gets the wider 15%; every other size, including unknown text, gets 11%.
    /// </summary>
    public string GalleryWidthPct => GallerySize == "Large" ? "15%" : "11%";
    public string QrWidthPct => QrSize == "Large" ? "15%" : "11%";
    /// <summary>
    /// Returns the session manager's collection itself, so the page sees its additions as they
    /// happen.
    /// </summary>
    public ObservableCollection<ProcessResult> ProgressResults => _sessionManager.ProcessResults;

    // Brand colors read directly as hex strings.
    public string PrimaryColor => _settingsService.GetValue<string>("UIColorsPrimary") ?? "#7F56D9";
    public string SecondaryColor => _settingsService.GetValue<string>("UIColorsSecondary") ?? "#6941C6";
    public string BackgroundColor => _settingsService.GetValue<string>("UIColorsBackground") ?? "#42307D";

    // ButtonBG / Accent / AccentGradient / Secondary CSS strings from the branding color entries,
    // falling back to hardcoded defaults when the entry is missing.
    public string ButtonBgCss
    {
        get
        {
            var entry = LoadColorEntry("UIColorsButtonBG");
            if (entry == null) return "#9E77ED";
            // Any fill type other than Solid is drawn as a 135° linear gradient, and each missing
            // color falls back to its own default.
            return entry.FillType != ColorFillType.Solid
                ? $"linear-gradient(135deg, {entry.Color1 ?? "#9E77ED"}, {entry.Color2 ?? "#6941C6"})"
                : (entry.Color1 ?? "#9E77ED");
        }
    }
    /// <summary>
    /// Only Color1 is used here, even for gradient entries.
    /// </summary>
    public string AccentCss => LoadColorEntry("UIColorsPrimary")?.Color1 ?? "#B692F6";
    public string AccentGradientCss
    {
        get
        {
            // Secondary -> primary gradient.
            var secondary = LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";
            var primary = LoadColorEntry("UIColorsPrimary")?.Color1 ?? "#B692F6";
            return $"linear-gradient(135deg, {secondary}, {primary})";
        }
    }
    public string SecondaryCss => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";

    // Secondary color used as text on the dark card.
    public string SecondaryOnCardCss => ReadableOnDarkCard(SecondaryCss);

    public string ButtonTextColor => LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";

    // Auto-contrast: a light fill gets a dark foreground, otherwise white.
    public string ButtonForegroundCss
        => IsLightColor(LoadColorEntry("UIColorsButtonBG")?.Color1) ? "#000000" : "#FFFFFF";
    /// <summary>
    /// A missing or unparseable color gives luminance -1, which is not light, so the text is white.
    /// </summary>
    public string AccentForegroundCss
        => IsLightColor(LoadColorEntry("UIColorsPrimary")?.Color1) ? "#000000" : "#FFFFFF";

    // Accent color used as text on the dark card; a color too dark to read there falls back to white.
    public string AccentOnCardCss => ReadableOnDarkCard(AccentCss);

    private static string ReadableOnDarkCard(string hex)
    {
        // For "#808080" each channel is about 0.216 after linearizing, so the luminance is about
        // 0.216, below 0.25, and white is returned. An unparseable value (-1) is returned
        // unchanged.
        double lum = RelativeLuminance(hex);
        return lum < 0 || lum >= 0.25 ? hex : "#FFFFFF";
    }

    // WCAG relative luminance (0 = black, 1 = white). < 0 means "can't parse".
    private static double RelativeLuminance(string hex)
    {
        // Accepts "#RGB", "#RRGGBB" or "#RRGGBBAA" with or without '#'. "#fff" expands to
        // "ffffff"; any other length returns -1.
        if (string.IsNullOrWhiteSpace(hex)) return -1;
        var clean = hex.Trim().TrimStart('#');
        if (clean.Length == 3) clean = string.Concat(clean[0], clean[0], clean[1], clean[1], clean[2], clean[2]);
        if (clean.Length == 8) clean = clean.Substring(0, 6); // strip alpha
        if (clean.Length != 6 || !int.TryParse(clean, System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out var rgb)) return -1;
        // Linearizes one 0–255 channel: small values scale linearly and larger ones follow the 2.4
        // power curve, so 255 maps to 1.0 and 0 maps to 0.
        static double Channel(int c) { double v = c / 255.0; return v <= 0.03928 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4); }
        // The weights add up to 1, so white ("#FFFFFF") gives exactly 1.0 and black gives 0.
        return 0.2126 * Channel((rgb >> 16) & 0xFF) + 0.7152 * Channel((rgb >> 8) & 0xFF) + 0.0722 * Channel(rgb & 0xFF);
    }

    // Luminance > 0.45 counts as "light" enough to need a dark foreground.
    private static bool IsLightColor(string? hex)
    {
        var lum = RelativeLuminance(hex);
        // White at 1.0 counts as light and gets a black foreground; mid-grey at about 0.216
        // doesn't.
        return lum >= 0 && lum > 0.45;
    }

    // Background media of the sharing screen, else the background color style.
    public bool IsBackgroundVideo { get; private set; }
    public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);

    // Sharing background opacity, falling back to the branding background opacity (default 20), as a percent.
    public double BgOpacity
    {
        get
        {
            // The sharing-specific setting wins, then the branding one, then 20. So 20 becomes
            // 0.2, and 100 becomes fully opaque 1.0.
            var op = _settingsService.GetValue<int?>("SharingBgOpacity")
                     ?? _settingsService.GetValue<int?>("UIBackgroundOpacity")
                     ?? 20;
            return op / 100.0;
        }
    }
    public string BackgroundColorStyle => BuildBackgroundColorStyle();
    private ColorSettingEntry? LoadColorEntry(string key)
    {
        // Any failure reading or converting the entry gives null, which every caller turns into
        // its hard-coded default color.
        try { return _settingsService.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }
    private string BuildBackgroundColorStyle()
    {
        // A missing entry gives a radial default; Solid gives Color1 alone; a radial gradient is
        // circular; every other gradient type is drawn as a linear gradient.
        var entry = LoadColorEntry("UIColorsBackground");
        if (entry == null) return @"radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (entry.FillType == ColorFillType.Solid) return entry.Color1 ?? "#3E1C96";
        if (entry.GradientType == ColorGradientType.Radial) return $"radial-gradient(circle, {entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
        return $"linear-gradient({entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
    }

	private void LoadLogoMedia()
	{
		try
		{
			// LogoEnabled comes only from the toggle, while the source is resolved separately, so
			// a toggled logo whose file is missing can be enabled with an empty source.
			var logoEntry = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
			LogoEnabled = logoEntry is { IsToggled: true };
			var eventLogo = ResolveEventLogoSrc();
			// The branding helper gets the event logo, possibly null, and picks the final source.
			// Without it, the event logo is used as is.
			if (_branding != null)
				LogoMediaSrc = _branding.ResolveLogoSrc(LogoUsage.Normal, LogoOrientation.Normal, eventLogo);
			else
				LogoMediaSrc = eventLogo ?? string.Empty;
		}
		catch { LogoMediaSrc = string.Empty; }
	}

	// The event logo is only used when its file exists locally.
	private string? ResolveEventLogoSrc()
	{
		try
		{
			// A negative LocalId means no file was chosen; 0 still goes on to a lookup.
			var logoEntry = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
			if (logoEntry == null || logoEntry.LocalId < 0) return null;
			var fileService = _fileTypeMapper?.GetFileProcessorService(logoEntry.Type);
			var lf = fileService?.GetFile(logoEntry.LocalId);
			if (lf == null || !FileHelper.Exists(lf.LocalPath)) return null;
			// Files without a recorded MIME type are served as PNG.
			var mime = lf.MimeType ?? "image/png";
			// dedicated prefix so it never shares URL-cache state with the welcome-screen logo
			return _mediaServer?.RegisterFile("logo_sharing_rt", lf.LocalPath, mime);
		}
		catch { return null; }
	}

    private void LoadBackgroundMedia()
    {
        // Called from the constructor and again from Initialize, so a changed background setting
        // shows up when the page is opened again.
        var boothBackground = BoothBackgroundResolver.Resolve(_settingsService, _fileTypeMapper, _mediaServer,
            "SharingScreenBackground");
        BackgroundMediaSrc = boothBackground.Src;
        IsBackgroundVideo = boothBackground.IsVideo;
    }
    public bool IsWatermarkVisible
    {
        get
        {
            // The watermark appears only when it is enabled, its file resolved, and the result is
            // locked behind payment.
            if (!_settingsService.GetValue<bool>("WatermarkEnabled")) return false;
            if (string.IsNullOrEmpty(WatermarkImageSrc)) return false;
            return IsResultLockedForPayment;
        }
    }
    private void LoadWatermarkMedia()
    {
        try
        {
            // Loaded only in Initialize, not in the constructor. An untoggled entry, a negative
            // id, a missing file or any exception leaves the source empty, which hides the
            // watermark.
            var entry = _settingsService.GetValue<FileSettingEntry?>("WatermarkImage");
            if (entry == null || !entry.IsToggled || entry.LocalId < 0)
            {
                WatermarkImageSrc = string.Empty;
                return;
            }
            var fileService = _fileTypeMapper?.GetFileProcessorService(entry.Type);
            var local = fileService?.GetFile(entry.LocalId);
            if (local == null || !FileHelper.Exists(local.LocalPath))
            {
                WatermarkImageSrc = string.Empty;
                return; // file missing locally
            }
            var mime = local.MimeType ?? "image/png";
            WatermarkImageSrc = _mediaServer?.RegisterFile("watermark_sharing_runtime", local.LocalPath, mime) ?? string.Empty;
        }
        catch { WatermarkImageSrc = string.Empty; }
    }

    private FeaturePricingOption SelectedFeaturePricingOption => _settingsService.GetValue<FeaturePricingOption>("FeaturePricingOption");

    /// <summary>
    /// Download payment applies only under the two pricing options that include downloads.
    /// </summary>
    private bool IsDownloadOfferAllowed => SelectedFeaturePricingOption == FeaturePricingOption.DownloadOnly
                                           || SelectedFeaturePricingOption == FeaturePricingOption.PrintDownload;

    public bool IsDownloadPaymentNeeded
    {
        get
        {
            // Reads CurrentResult directly rather than the cached session.
            var options = _sessionManager.CurrentResult?.PaymentOptions;
            if (options is not { PaymentActive: true }) return false;
            if (!IsDownloadOfferAllowed) return false;
            // A missing or zero session price means there is nothing to pay for download.
            if ((options.SessionPrice ?? 0) <= 0) return false;
            return !(_sessionManager.CurrentResult?.PaymentResults?.SessionPricePaid ?? false);
        }
    }

    public bool IsMinPrintPaymentNeeded
    {
        get
        {
            var options = _sessionManager.CurrentResult?.PaymentOptions;
            if (options is not { PaymentActive: true }) return false;
            // The minimum print fee applies only under the session-and-print pricing option.
            if (SelectedFeaturePricingOption != FeaturePricingOption.PrintDownload) return false;
            if ((options.SessionPrice ?? 0) > 0) return false; // session price fee covers unlimited prints
            // Needs a minimum print count of at least 1 and a positive per-print price before the
            // minimum fee applies.
            if (_settingsService.GetValue<int>("PrintMinimumPaymentCount") < 1) return false;
            if ((options.PrintPrice ?? 0) <= 0) return false;
            return !(_sessionManager.CurrentResult?.PaymentResults?.SessionPricePaid ?? false);
        }
    }

    // Result preview is locked when any payment hurdle applies and the payment screen is available.
    public bool IsResultLockedForPayment
        => _appNavManager.CanNavigateTo("photopayment") && (IsDownloadPaymentNeeded || IsMinPrintPaymentNeeded);

    public bool TryNavigateToPaymentForDownload()
    {
        // Every download-style share action calls this first; true means the user was sent to
        // payment and the action must stop.
        if (!IsResultLockedForPayment) return false;
        _appNavManager.NavigateTo("photopayment");
        return true;
    }

    public bool IsQrCodeDisplayVisibleAndQrVisible => IsQrVisible && !IsResultLockedForPayment;

    /// <summary>
    /// The QR spinner shows until GenerateQr sets a source, and again after a new session clears
    /// it.
    /// </summary>
    public bool IsResultQRLoadingVisible => string.IsNullOrWhiteSpace(ResultQrImageSrc);

    /// <summary>
    /// Counts as syncing while a tracked entity exists and its status is anything but Synced.
    /// </summary>
    public bool IsCurrentMediaSyncing => _trackedMediaEntity != null && _trackedMediaEntity.CurrentSyncStatus != SyncStatus.Synced;

    public double CurrentMediaSyncProgress => _trackedMediaEntity?.CloudSyncronizationProgress ?? 0;

    /// <summary>
    /// The progress fraction is scaled and clamped, and the cast truncates: 0.456 gives 45 and 1.2
    /// gives 100.
    /// </summary>
    public int CurrentMediaSyncProgressPercent => (int)Math.Clamp(CurrentMediaSyncProgress * 100, 0, 100);

    public void Initialize()
    {
        // The background and watermark are refreshed first, so the settings are current when the
        // result is displayed.
        LoadBackgroundMedia();
        LoadWatermarkMedia();
        var current = _sessionManager.CurrentResult;
        // Only a completed session with media is cached as the displayed result. Any other
        // current session shows its loading preview.
        if (current != null && current.ResultMedias?.Count > 0
            && current.ProcessStatus == GalriVio.SessionManagementLibrary.Core.Models.Dto.SessionProcessStatus.Completed)
        {
            // Shows the last media of the completed result, e.g. index 2 of 3. A completed session
            // without media takes neither branch and keeps the current state.
            _cachedSession = current;
            _resultCount = current.ResultMedias.Count;
            _currentResultIndex = current.ResultMedias.Count - 1;
            _isResultLoadingVisible = false;
            _isResultPrintable = true;
            UpdateVideoVisibilityFromCache();
        }
        else if (current != null
            && current.ProcessStatus != GalriVio.SessionManagementLibrary.Core.Models.Dto.SessionProcessStatus.Completed)
        {
            _isResultLoadingVisible = true;
            if (current.LoadingPreviewImageLocalId > 0)
            {
                // The full-size source is tried first; the regular image source is the fallback
                // when it comes back blank.
                ResultImageSrc = _mediaHelper.GetMediaSrcFullSize(current.LoadingPreviewImageLocalId);
                if (string.IsNullOrWhiteSpace(ResultImageSrc))
                    ResultImageSrc = _mediaHelper.GetMediaSrc(current.LoadingPreviewImageLocalId, MediaType.Image);
            }
        }
        // RefreshMediaAsync runs synchronously and returns a completed task, so discarding it
        // loses nothing. The QR is tried afterwards for sessions that already have a cloud object.
        _ = RefreshMediaAsync();
        TryGenerateQrIfReady();
    }

    /// <summary>
    /// Called once the page's JS runtime is available; refreshes the displayed media.
    /// </summary>
    public Task AttachJsRuntimeAsync() => RefreshMediaAsync();

    /// <summary>
    /// Called when the page goes hidden. Clears any error overlay so the next session starts fresh.
    /// </summary>
    public void OnPageHidden()
    {
        // Only the error flag is cleared; the cached session and QR stay until the next session
        // start.
        _isErrorStatus = false;
        StateChanged?.Invoke();
    }
    public void Done(string source = "button")
    {
        // Telemetry records where the completion came from before the session manager completes
        // the session.
        _telemetry.Event("session_completed");
        _telemetry.Log("session_completed", ("source", source), ("result_count", ResultCount), ("current_result_index", CurrentResultIndex),
            ("is_station_mode", IsStationMode), ("is_error_status", IsErrorStatus),
            ("session_price_paid", _sessionManager.CurrentResult?.PaymentResults?.SessionPricePaid ?? false));
        // Only the "timeout" source passes true; any other source, including the default "button",
        // passes false. The call isn't awaited.
        _sessionManager.CompleteAsync(source == "timeout");
    }
    public void ReUse()
    {
        _telemetry.Event("session_reuse_captures");
        _telemetry.Log("session_reuse_captures", ("result_count", ResultCount), ("has_reusable_captures", HasReusableCaptures), ("is_retake_button", IsRetakeButton));
        // Does nothing when the manager no longer allows reuse, even though the telemetry was
        // already logged.
        if (_sessionManager.CanRetakeWithSameCaptures) _sessionManager.RetakeWithSameCaptures();
    }
    public void ShowEmail()
    {
        _telemetry.Event("share_option_selected");
        _telemetry.Log("share_option_selected", ("method", "email"), ("result_count", ResultCount), ("event_mode", EventMode.ToString()));
        // Telemetry is logged before the payment check, so redirected taps are counted too.
        if (TryNavigateToPaymentForDownload()) return;
        ShowInputRequested?.Invoke(this, new ShowInputGroupEventArgs
        {
            InputType = FormInputType.Email,
            TitleText = _texts.Get("YourEmail") ?? "Your email"
        });
    }
    public void ShowSms()
    {
        _telemetry.Event("share_option_selected");
        _telemetry.Log("share_option_selected", ("method", "sms"), ("result_count", ResultCount), ("event_mode", EventMode.ToString()));
        if (TryNavigateToPaymentForDownload()) return;
        // The dialog type decides which fields the page collects; SubmitInput later combines the
        // dial code and number.
        ShowInputRequested?.Invoke(this, new ShowInputGroupEventArgs
        {
            InputType = FormInputType.PhoneNumber,
            TitleText = _texts.Get("YourPhoneNumber") ?? "Your phone number"
        });
    }
    public void ShowWhatsapp()
    {
        _telemetry.Event("share_option_selected");
        _telemetry.Log("share_option_selected", ("method", "whatsapp"), ("result_count", ResultCount), ("event_mode", EventMode.ToString()));
        if (TryNavigateToPaymentForDownload()) return;
        ShowInputRequested?.Invoke(this, new ShowInputGroupEventArgs
        {
            InputType = FormInputType.WhatsApp,
            TitleText = _texts.Get("YourWhatsAppNumber") ?? "Your WhatsApp number"
        });
    }

    /// <summary>
    /// Saves the current result media to the device and reports the outcome unless the user cancelled.
    /// </summary>
    public async Task SaveToDevice()
    {
		// Re-entry guard: a second tap while a save is running returns at once.
		if (IsSavingToDevice) return;
		_telemetry.Event("share_option_selected");
		_telemetry.Log("share_option_selected", ("method", "save_to_device"), ("result_count", ResultCount), ("is_result_video_visible", IsResultVideoVisible));
        if (TryNavigateToPaymentForDownload()) return;
        var session = _cachedSession ?? _sessionManager.CurrentResult;
        var mediaList = session?.ResultMedias;
        if (mediaList == null || mediaList.Count == 0) return;
        // An index outside the list falls back to the last media rather than failing.
        var resultMedia = _currentResultIndex >= 0 && _currentResultIndex < mediaList.Count ? mediaList[_currentResultIndex] : mediaList[^1];
        if (resultMedia == null) return;
        // The file service is chosen by media type, so a video saves its video file and not its
        // cover.
        var fileService = _fileTypeMapper?.GetFileProcessorService(
            resultMedia.MediaType == GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Video
                ? GalriVio.UserDataLibrary.Core.Enums.FileType.Video
                : GalriVio.UserDataLibrary.Core.Enums.FileType.Image);
        var fileLocalEntity = fileService?.GetFile(resultMedia.LocalId);
        if (fileLocalEntity == null || !FileHelper.Exists(fileLocalEntity.LocalPath)) return;

        // The busy flag is raised only after every lookup has succeeded, and the finally block
        // always lowers it again.
        IsSavingToDevice = true;
        StateChanged?.Invoke();
        try
        {
            var saveResult = await ResolveMediaSave().SaveToGalleryAsync(fileLocalEntity.LocalPath);
			System.Diagnostics.Trace.WriteLine($"[SHARE] save_to_device success={saveResult.Success} cancelled={saveResult.Cancelled} err={saveResult.ErrorMessage}");
			_telemetry.Log("save_to_device_result", ("success", saveResult.Success), ("cancelled", saveResult.Cancelled));
			// A cancelled save shows no alert; success and failure each show their own message.
			if (!saveResult.Cancelled)
				ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
				{
					Title = "",
					Message = saveResult.Success
						? (_texts.Get("SavedToDevice") ?? "Saved to your device.")
						: (_texts.Get("SaveToDeviceFailed") ?? "Couldn't save to your device.")
				});
		}
		catch (Exception vmExLog) { System.Diagnostics.Trace.WriteLine($"[SHARE] save_to_device FAIL {vmExLog.GetType().Name}: {vmExLog.Message}"); }
		finally
        {
            IsSavingToDevice = false;
            StateChanged?.Invoke();
        }
    }

    // Uses the registered MediaSaveService, else builds one with the file save service and the default folder picker.
    private MediaSaveService? _mediaSave;
	/// <summary>
	/// Resolved once and kept. The registered service wins; otherwise one is built from the
	/// registered file save service and the default folder picker.
	/// </summary>
	private MediaSaveService ResolveMediaSave()
		=> _mediaSave ??= ServiceHelper.GetService<MediaSaveService>()
			?? new MediaSaveService(ServiceHelper.GetService<IFileSaveService>(), FolderPicker.Default);

    public async Task ShareNative(MouseEventArgs e)
    {
		_telemetry.Event("share_option_selected");
		_telemetry.Log("share_option_selected", ("method", "native"), ("result_count", ResultCount), ("is_result_video_visible", IsResultVideoVisible));
        if (TryNavigateToPaymentForDownload()) return;
        // Picks the media the same way as SaveToDevice, including the fallback to the last item.
        var session = _cachedSession ?? _sessionManager.CurrentResult;
        var mediaList = session?.ResultMedias;
        if (mediaList == null || mediaList.Count == 0) return;
        var resultMedia = _currentResultIndex >= 0 && _currentResultIndex < mediaList.Count ? mediaList[_currentResultIndex] : mediaList[^1];
        if (resultMedia == null) return;
        var fileService = _fileTypeMapper?.GetFileProcessorService(
            resultMedia.MediaType == GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Video
                ? GalriVio.UserDataLibrary.Core.Enums.FileType.Video
                : GalriVio.UserDataLibrary.Core.Enums.FileType.Image);
        var fileLocalEntity = fileService?.GetFile(resultMedia.LocalId);
        if (fileLocalEntity == null || !FileHelper.Exists(fileLocalEntity.LocalPath)) return;
        // A 1x1 rectangle at the click point gives the share sheet an anchor on platforms that
        // present it as a popover.
        var rect = new Rect(e.ClientX, e.ClientY, 1, 1);
        try
        {
            await Share.Default.RequestAsync(
                new ShareFileRequest
                {
                    Title = "Share",
                    File = new ShareFile(fileLocalEntity.LocalPath),
                    PresentationSourceBounds = rect
                });
        }
        catch (Exception)
        {
            // Device share UI may not be available in some contexts; safe to ignore.
        }
    }

    public void ShowQr()
    {
        // The title comes from a setting, uppercased with the client culture, and defaults to the
        // phone-number prompt.
        ShowInputRequested?.Invoke(this, new ShowInputGroupEventArgs
        {
            InputType = FormInputType.QR,
            TitleText = Upper(_settingsService.GetValue<string>("SharingScreenPhoneNumberTitle") ?? "Your phone number")
        });
    }
    public void ShowPrint()
    {
		_telemetry.Event("share_option_selected");
		_telemetry.Log("share_option_selected", ("method", "print"), ("is_print_error_state", IsPrintErrorState), ("show_combine_badge", ShowCombineBadge), ("result_count", ResultCount));
        // Each failure shows its own alert in this order: no session, printer offline, then the
        // allowance checks.
        if (_sessionManager.CurrentResult == null)
        {
            ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs { Title = "Error", Message = "No active session found." });
            return;
        }
        if (!_sharingDataInfoService.PrinterSuitable)
        {
            ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
            {
                Title = LocalizationService.GetValue("PrinterOffline", "Settings") ?? "Printer Offline",
                Message = LocalizationService.GetValue("PrinterNotAvailable", "Settings") ?? "Printer is not available."
            });
            return;
        }
        // No remaining allowance blocks the print button tap.
        var remainingAllowance = ComputeRemainingPrintAllowance();
        if (remainingAllowance <= 0)
        {
            // The admin limit is checked first, so an exhausted admin allowance always shows the
            // limit alert, even if payment is possible.
            if (_sharingDataInfoService.RemainingSessionAdminLimitPrints <= 0)
            {
                // Out of admin allowance.
                ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
                {
                    Title = LocalizationService.GetValue("PrintLimitReached", "Settings") ?? "Print Limit Reached",
                    Message = LocalizationService.GetValue("PrintLimitReachedMessage", "Settings") ?? "You have reached the maximum number of prints allowed for this session.",
                    Cancel = LocalizationService.GetValue("OK", "Settings") ?? "OK"
                });
                return;
            }
            // With paid prints still recorded, the tap just returns without a message.
            if (_sessionManager.RemainingPaidPrints <= 0)
            {
                // No allowance left and none purchased yet: offer the payment screen when available.
                if (_appNavManager.CanNavigateTo("photopayment"))
                    _appNavManager.NavigateTo("photopayment");
                else
                    ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
                    {
                        Title = LocalizationService.GetValue("PrintLimitReached", "Settings") ?? "Print Limit Reached",
                        Message = LocalizationService.GetValue("PrintLimitReachedMessage", "Settings") ?? "You have reached the maximum number of prints allowed for this session.",
                        Cancel = LocalizationService.GetValue("OK", "Settings") ?? "OK"
                    });
            }
            return;
        }
        // When two strips are printed at once, the picker steps by 2 and its maximum doubles.
        var layout = _sessionManager.PrintLayout ?? SharingPrintLayout.Default;
        // Layouts that aren't strips always print one per job, even with PrintTwoAtOnce on.
        var stripsPerPrint = StripsPerPrint(layout);
        // Example: 25 prints left and two strips per print gives min(25, 10) × 2 = 20 with step 2;
        // 3 left and one strip gives 3 with step 1.
        ShowInputRequested?.Invoke(this, new ShowInputGroupEventArgs
        {
            InputType = FormInputType.Print,
            TitleText = _texts.Get("SelectQuantity") ?? "Select Quantity",
            MaxValue = (int)Math.Min(remainingAllowance, MaxPrintQuantityPerSubmit) * stripsPerPrint,
            Step = stripsPerPrint
        });
    }

    // Builds a named print size from the layout dimensions, or null when they are missing.
    private static DeclaredPrintSize? BuildDeclaredPrintSize(SharingPrintLayout layout)
        => layout.WidthPx > 0 && layout.HeightPx > 0
            ? new DeclaredPrintSize
			{
				WidthPx = layout.WidthPx!.Value,
				HeightPx = layout.HeightPx!.Value,
				SizeName = $"{layout.WidthPx.Value}x{layout.HeightPx.Value}"
            }
            : null;

	// PrintTwoAtOnce matters only when the output is a strip - otherwise it's the normal single print.
	private static int StripsPerPrint(SharingPrintLayout layout)
		=> layout.PrintTwoAtOnce && (BuildDeclaredPrintSize(layout)?.IsStrip ?? false) ? 2 : 1;

    // Remaining print budget: session remaining bounded by the window limit and the event remaining.
    private long ComputeRemainingPrintAllowance()
    {
        // A session without its own limit is bounded only by the window limit; int.MaxValue stands
        // for no limit at all.
        if (_sharingDataInfoService.IsSessionUnlimited)
            return _sharingDataInfoService.IsWindowUnlimited ? int.MaxValue : _sharingDataInfoService.WindowLimit;
        // Example: 3 left in the session, a window limit of 5 and 10 left for the event gives 3.
        if (!_sharingDataInfoService.IsWindowUnlimited)
            return Math.Min(_sharingDataInfoService.RemainingSessionPrints,
                Math.Min(_sharingDataInfoService.WindowLimit, _sharingDataInfoService.RemainingEventPrints));
        return Math.Min(_sharingDataInfoService.RemainingSessionPrints,
            _sharingDataInfoService.RemainingEventPrints);
    }

    public void OpenGallery()
    {
        _telemetry.Event("sharing_gallery_opened");
        _telemetry.Log("sharing_gallery_opened", ("result_count", ResultCount), ("has_gallery_items", HasGalleryItems));
        // Does nothing when navigation to the gallery is not allowed.
        if (!_appNavManager.CanNavigateTo("gallery")) return;
        _appNavManager.NavigateTo("gallery");
    }
    /// <summary>
    /// True when the media being drawn on is a video; the drawing is then made on its cover image.
    /// </summary>
    public bool IsDrawVideoMode => _drawTargetVideoLocalId > 0;

    /// <summary>SessionResult localId of the session being viewed (0 if none).</summary>
    public int GetCurrentSessionResultLocalId()
    {
        // The cached session wins, so after completion this still reports the shown session.
        var session = _cachedSession ?? _sessionManager.CurrentResult;
        return session?.LocalId ?? 0;
    }

    /// <summary>
    /// Draw target media id: the current image's or video's LocalId. 0 = nothing drawable.
    /// </summary>
    public int GetCurrentDrawableMediaLocalId()
    {
        // Accepts video as well as image, unlike GetCurrentDrawableImageLocalId below.
        var media = GetCurrentMedia();
        if (media == null || media.LocalId <= 0) return 0;
        if (media.MediaType != MediaType.Image && media.MediaType != MediaType.Video) return 0;
        return media.LocalId;
    }
    public int GetCurrentDrawableImageLocalId()
    {
        var media = GetCurrentMedia();
        return media?.MediaType == MediaType.Image ? media.LocalId : 0;
    }
    public int GetDrawBaseImageLocalId() => _drawBaseImageLocalId;
    public string? GetDrawStrokesJson() => _drawStrokesJson;
    public bool HasExistingDrawnResult => _drawnResultLocalId > 0;

    public async Task<byte[]?> GetDrawBaseImageBytesAsync()
    {
        var localId = _drawBaseImageLocalId;
        // Returns null when no drawing has been opened or the image file is gone; the page has to
        // handle null.
        if (localId <= 0) return null;
        var localImage = _imageService.Repository.GetById(localId);
        var path = localImage?.LocalPath;
        if (string.IsNullOrEmpty(path) || !FileHelper.Exists(path)) return null;
        return await FileHelper.ReadAllBytesAsync(path);
    }

    public async Task<byte[]?> GetDrawTargetVideoBytesAsync()
    {
        // Only set in video draw mode; 0 returns null.
        var localId = _drawTargetVideoLocalId;
        if (localId <= 0) return null;
        var localVideo = _videoService.Repository.GetById(localId);
        var path = localVideo?.LocalPath;
        if (string.IsNullOrEmpty(path) || !FileHelper.Exists(path)) return null;
        return await FileHelper.ReadAllBytesAsync(path);
    }

    /// <summary>
    /// Set when the drawing page is opened from the sharing screen.
    /// </summary>
    public bool SuppressThankYouOnce { get; set; }
    public void OpenDrawing()
    {
        // The same media checks as GetCurrentDrawableMediaLocalId are repeated so a stale tap
        // can't open the drawing page.
        var media = GetCurrentMedia();
        if (media == null || media.LocalId <= 0) return;
        if (media.MediaType != MediaType.Image && media.MediaType != MediaType.Video) return;
        var mediaLocalId = media.LocalId;
        var sessionLocalId = _cachedSession?.LocalId ?? _sessionManager.CurrentResult?.LocalId ?? -1;
        // A different session, or -1 when none is known, wipes all draw state, so strokes can't
        // carry over to another session's media.
        if (sessionLocalId != _drawStateSessionLocalId)
        {
            _drawStateSessionLocalId = sessionLocalId;
            _drawBaseImageLocalId = 0;
            _drawTargetVideoLocalId = 0;
            _drawnResultLocalId = 0;
            _drawStrokesJson = null;
        }
        // When the current media is the saved drawing, the existing draw state is kept;
        // otherwise the drawing rebases onto the current image or the video's cover image.
        if (!(_drawnResultLocalId > 0 && mediaLocalId == _drawnResultLocalId))
        {
            // For a video the base image is its cover. A video without a cover aborts before any
            // state changes, so the drawing page isn't opened.
            if (media.MediaType == MediaType.Video)
            {
                VideoLocalEntity? video = _videoService.Repository.GetById(mediaLocalId);
                if (video == null || video.CoverImageLocalId <= 0) return;
                _drawTargetVideoLocalId = mediaLocalId;
                _drawBaseImageLocalId = video.CoverImageLocalId;
            }
            else
            {
                _drawTargetVideoLocalId = 0;
                _drawBaseImageLocalId = mediaLocalId;
            }
            // Rebasing onto new media drops old strokes; reopening the saved drawing keeps them so
            // it can be edited.
            _drawStrokesJson = null;
        }
        if (_drawBaseImageLocalId <= 0) return;
        _telemetry.Event("sharing_draw_opened");
        _telemetry.Log("sharing_draw_opened", ("is_draw_video_mode", IsDrawVideoMode), ("has_existing_drawn_result", HasExistingDrawnResult), ("result_count", ResultCount));
        // Set just before navigating to the drawing page; this class never reads or clears it.
        SuppressThankYouOnce = true;
        _appNavManager.NavigateTo("drawing");
    }
    public void CloseDrawing()
    {
        _appNavManager.NavigateTo("sharing");
    }
    public async Task<bool> SaveDrawingAsync(byte[] pngBytes, string? strokesJson)
    {
        // Empty or null strokes keep the previously stored strokes instead of erasing them.
        _drawStrokesJson = string.IsNullOrEmpty(strokesJson) ? _drawStrokesJson : strokesJson;
        if (!_sessionManager.CanSaveDrawing) return false;
        // Passes the previous drawn result id, 0 on the first save. A positive returned id becomes
        // the one passed next time, and 0 or less reports failure and leaves the id unchanged.
        var newId = await _sessionManager.SaveDrawnResultAsync(pngBytes, _drawnResultLocalId);
        if (newId > 0)
        {
            _drawnResultLocalId = newId;
            return true;
        }
        return false;
    }

    public async Task<bool> SaveDrawingVideoAsync(byte[] strokesPngBytes, string? strokesJson)
    {
        _drawStrokesJson = string.IsNullOrEmpty(strokesJson) ? _drawStrokesJson : strokesJson;
        if (!_sessionManager.CanSaveDrawing) return false;
        // Draws onto the target video recorded by OpenDrawing, with the same id handling as
        // SaveDrawingAsync.
        var newId = await _sessionManager.SaveDrawnVideoResultAsync(
            strokesPngBytes, _drawTargetVideoLocalId, _drawnResultLocalId);
        if (newId > 0)
        {
            _drawnResultLocalId = newId;
            return true;
        }
        return false;
    }
    public void NavigateNext() => NavigateNext("button");
    public void NavigatePrevious() => NavigatePrevious("button");
    public void NavigateNext(string source)
    {
        // Stops at the last item: with 3 results, index 2 stays at 2.
        if (_currentResultIndex >= _resultCount - 1) return;
		_currentResultIndex++;
		_telemetry.Log("sharing_result_navigated", ("direction", "next"), ("source", source), ("current_result_index", CurrentResultIndex), ("result_count", ResultCount));
        // Video visibility is updated before the refresh, since RefreshMediaAsync uses it to
        // choose between cover and stream.
        UpdateVideoVisibilityFromCache();
        _ = RefreshMediaAsync();
    }

    public void NavigatePrevious(string source)
    {
        // Stops at index 0, so it never goes negative.
        if (_currentResultIndex == 0) return;
		_currentResultIndex--;
		_telemetry.Log("sharing_result_navigated", ("direction", "previous"), ("source", source), ("current_result_index", CurrentResultIndex), ("result_count", ResultCount));
        UpdateVideoVisibilityFromCache();
        _ = RefreshMediaAsync();
    }

    public void SubmitInput(FormInputType inputType, string? phoneNumber, string? selectedCountry, string? email, int quantity)
    {
        _telemetry.Event("share_submit");
        _telemetry.Log("share_submit", ("input_type", inputType.ToString()), ("quantity", quantity), ("result_count", ResultCount));
        switch (inputType)
        {
            case FormInputType.Email:
                // A validation failure returns before HideInputRequested, so the dialog stays open
                // for a correction.
                if (string.IsNullOrEmpty(email) || !EmailHelper.IsValidEmail(email))
                {
                    ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
                    {
                        Title = _texts.Get("InvalidEmail") ?? "Invalid Email",
                        Message = _texts.Get("InvalidEmailMessage") ?? "Please enter a valid email address."
                    });
                    return;
                }
                // Sent without waiting, and the dialog closes right away; failures are only logged
                // inside BuildAndSendEmailAsync.
                _ = BuildAndSendEmailAsync(email);
                break;
            case FormInputType.Print:
                var currentMedia = GetCurrentMedia();
                // Without a current media or session nothing is printed, but the dialog still
                // closes after the switch.
                if (currentMedia != null && currentMedia.LocalId > 0 && _sessionManager.CurrentResult != null)
                {
                    try
                    {
                        // When two strips are printed at once, each print job covers `stripsPerPrint`
                        // of the picked count: ceil(count / stripsPerPrint) jobs.
                        var layout = _sessionManager.PrintLayout ?? SharingPrintLayout.Default;
                        var printSize = BuildDeclaredPrintSize(layout);
                        var use2InchCut = layout.Use2InchCut;
                        var combineTwoUp = layout.CombineTwoUp;
                        var printTwoAtOnce = layout.PrintTwoAtOnce;
                        var stripsPerPrint = StripsPerPrint(layout);
                        // Rounds up to whole jobs: 5 strips at two per print gives (5 + 1) / 2 = 3
                        // jobs, and a quantity of 0 or less still gives 1 job.
                        var printCount = quantity < 1 ? 1 : (quantity + stripsPerPrint - 1) / stripsPerPrint;
                        // Clamp to the remaining print budget.
                        var remainingAllowance = ComputeRemainingPrintAllowance();
                        // The allowance is read again at submit, since counts may have changed
                        // while the picker was open.
                        if (remainingAllowance <= 0)
                        {
                            ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
                            {
                                Title = LocalizationService.GetValue("PrintLimitReached", "Settings") ?? "Print Limit Reached",
                                Message = LocalizationService.GetValue("PrintLimitReachedMessage", "Settings") ?? "You have reached the maximum number of prints allowed for this session.",
                                Cancel = LocalizationService.GetValue("OK", "Settings") ?? "OK"
                            });
                            HideInputRequested?.Invoke(this, EventArgs.Empty);
                            return;
                        }
                        // Example: 3 jobs requested with 2 left gives 2 jobs.
                        printCount = (int)Math.Min(printCount, remainingAllowance);
                        // Each job is linked to the session by both its local and cloud ids.
                        var sessionLocal = new EntityDbInfo(_sessionManager.CurrentResult.LocalId, _sessionManager.CurrentResult.CloudId);
                        var isVideo = currentMedia.MediaType == MediaType.Video;
                        if (isVideo)
                        {
                            // Videos print their cover image. The lookups assume that the video
                            // and cover exist, and a failure ends up in the catch below.
                            var video = _videoService.Repository.GetById(currentMedia.LocalId)!;
                            var imageLocal = _imageService.Repository.GetById(video.CoverImageLocalId)!;
                            for (int i = 0; i < printCount; i++)
                            {
                                var resultJob = _printerService.GeneratePrintJob(imageLocal, sessionLocal, null, printSize, use2InchCut, combineTwoUp, printTwoAtOnce);
                                // Only the id of the last combine job is kept, so the badge
                                // follows the newest one.
                                if (combineTwoUp && resultJob != null)
                                    _pendingCombineJobLocalId = resultJob.LocalId;
                            }
                        }
                        else
                        {
                            var imageLocal = _imageService.Repository.GetById(currentMedia.LocalId)!;
                            for (int i = 0; i < printCount; i++)
                            {
                                var resultJob = _printerService.GeneratePrintJob(imageLocal, sessionLocal, null, printSize, use2InchCut, combineTwoUp, printTwoAtOnce);
                                if (combineTwoUp && resultJob != null)
                                    _pendingCombineJobLocalId = resultJob.LocalId;
                            }
                        }
						_telemetry.Event("print");
						// The telemetry records the clamped job count, not the quantity picked.
						_telemetry.Set("printQty", printCount.ToString());
						_telemetry.Set("printSize", printSize?.ToString() ?? "");
						_telemetry.Log("print",
							("qty", printCount), ("size", printSize?.ToString() ?? ""));
					}
                    catch (Exception ex)
                    {
						_telemetry.Event("print_failed");
						_telemetry.Log("print_failed", ("error", ex.GetType().Name), ("media_type", currentMedia.MediaType.ToString()));
						// The exception message is shown as is, with the dialog closed and the
						// screen re-rendered.
						ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
                        {
                            Title = "Print Error",
                            Message = ex.Message
                        });
                        HideInputRequested?.Invoke(this, EventArgs.Empty);
                        StateChanged?.Invoke();
                        return;
                    }
                    StateChanged?.Invoke();
                }
                break;
            case FormInputType.PhoneNumber:
                // The raw number must be non-blank and the combined dial code and number must
                // validate.
                var fullPhoneNumber = CountryDialCodes.Combine(selectedCountry, phoneNumber);
                if (string.IsNullOrWhiteSpace(phoneNumber) || !SmsHelper.IsValidPhoneNumber(fullPhoneNumber))
                {
                    ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
                    {
                        Title = _texts.Get("InvalidPhoneNumber") ?? "Invalid Phone Number",
                        Message = _texts.Get("InvalidPhoneNumberMessage") ?? "Please enter a valid phone number."
                    });
                    return;
                }
                _ = BuildAndSendSmsAsync(fullPhoneNumber);
                break;
        }
        HideInputRequested?.Invoke(this, EventArgs.Empty);
    }
    private static string TrimTel(string? msg)
    {
        if (string.IsNullOrWhiteSpace(msg)) return "";
        msg = msg.Trim();
        // Keeps telemetry text short: a 200-character message becomes its first 160 characters,
        // and blank gives "".
        return msg.Length <= 160 ? msg : msg.Substring(0, 160);
    }

    private void OnResultRenderCompleted(object? a, SessionResultEntity e)
    {
        // Telemetry is logged for every render, and a second "render_failed" entry when there is
        // no media.
        var resultCount = e?.ResultMedias?.Count ?? 0;
        _telemetry.Event("render_finished");
        _telemetry.Log("render_finished", ("result_code", e?.ResultCode.ToString() ?? "None"), ("result_count", resultCount), ("has_media", resultCount > 0), ("format", e?.SessionStartFormat.ToString() ?? ""));
        if (resultCount == 0)
            _telemetry.Log("render_failed", ("result_code", e?.ResultCode.ToString() ?? "None"), ("format", e?.SessionStartFormat.ToString() ?? ""), ("process_status", e?.ProcessStatus.ToString() ?? ""), ("render_stage", e?.RenderStarted.ToString() ?? ""), ("requested_captures", e?.RequestedCaptureCount ?? 0), ("message", TrimTel(e?.Message)));
        // A result without media leaves the current state as it is; failure is shown only when
        // OnSessionCompleted sees a failing result code.
        if (e?.ResultMedias == null || e.ResultMedias.Count == 0) return;
        _cachedSession = e;
        _resultCount = e.ResultMedias.Count;
        _currentResultIndex = e.ResultMedias.Count - 1;
        _isResultLoadingVisible = false;
        _isErrorStatus = false;
        _isResultPrintable = true;
        UpdateVideoVisibilityFromCache();
        _ = RefreshMediaAsync();
        // The QR is reset only when the result belongs to another session, so a re-render of the
        // same session keeps its code.
        if (e.LocalId != _currentSessionLocalIdForQr)
        {
            _isSessionQrReady = false;
            _qrBytes = null;
            ResultQrImageSrc = string.Empty;
        }
        // Builds the QR right away when the result already has a cloud object; otherwise
        // OnSessionSyncedToCloud does it later.
        TryGenerateQrIfReady();
    }

    /// <summary>
    /// Preview render: shows the loading preview image and keeps the loading indicator up until the
    /// final result arrives through OnResultRenderCompleted.
    /// </summary>
    private void OnPreviewRenderCompleted(object? a, SessionResultEntity e)
    {
        // The loading flag stays up here even when the original media becomes printable.
        _isResultLoadingVisible = true;
        if (e?.LoadingPreviewImageLocalId > 0)
        {
            ResultImageSrc = _mediaHelper.GetMediaSrcFullSize(e.LoadingPreviewImageLocalId);
            if (string.IsNullOrWhiteSpace(ResultImageSrc))
                ResultImageSrc = _mediaHelper.GetMediaSrc(e.LoadingPreviewImageLocalId, GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Image);
        }
        // With AllowOriginalVersionPrint a guest can print the original media before the session finalizes.
        if (_settingsService.GetValue<bool>("AllowOriginalVersionPrint") && e?.ResultMedias?.Count > 0)
        {
            _isResultPrintable = true;
            // Points at the last original media, the same choice the final result makes.
            _currentResultIndex = e.ResultMedias.Count - 1;
            var previewMedia = e.ResultMedias[_currentResultIndex];
            if (previewMedia.MediaType == MediaType.Video)
            {
                // Original video: show its cover image.
                var coverLocalId = _videoService.Repository.GetById(previewMedia.LocalId)?.CoverImageLocalId ?? 0;
                // Prefers the cover image stored on the video record; without one, the helper's
                // cover source for the video id is used.
                ResultImageSrc = coverLocalId > 0
                    ? _mediaHelper.GetMediaSrcFullSize(coverLocalId)
                    : _mediaHelper.GetVideoCoverSrc(previewMedia.LocalId);
            }
            else
                ResultImageSrc = _mediaHelper.GetMediaSrcFullSize(previewMedia.LocalId);
        }
        StateChanged?.Invoke();
    }

    private void OnSessionTemplateSelected(object? a, SessionResultEntity started)
    {
        var current = _sessionManager.CurrentResult;
        // SessionStarted can fire while a finished, completed result is on screen. In that
        // case the displayed result and its QR are kept instead of being wiped.
        var alreadyFinal = current is { ProcessStatus: GalriVio.SessionManagementLibrary.Core.Models.Dto.SessionProcessStatus.Completed }
                           && current.ResultMedias?.Count > 0;
        // Returning early keeps the displayed result, index and QR untouched.
        if (alreadyFinal) return;
        // All result, QR, combine and error state is cleared so nothing from the previous session
        // shows while the new one renders.
        _cachedSession = null;
        _currentResultIndex = 0;
        _resultCount = 0;
        _isResultVideoVisible = false;
        _isResultLoadingVisible = true;
        _isResultPrintable = false;
        _isErrorStatus = false;
        _isSessionQrReady = false;
        _currentSessionLocalIdForQr = -1;
		_pendingCombineJobLocalId = null;
		_qrBytes = null;
        ResultVideoSrc = string.Empty;
        ResultQrImageSrc = string.Empty;
        try
        {
            var layout = _sessionManager.PrintLayout ?? SharingPrintLayout.Default;
            // A missing width or height is routed to the catch, which leaves an empty image
            // source.
            if (layout.WidthPx <= 0 || layout.HeightPx <= 0)
                throw new InvalidOperationException("cikti boyutu yok");
            // A solid black PNG at the print layout's pixel size fills the result frame with the
            // final output's dimensions until the preview arrives.
            var pngBytes = _imageService.CreateBlankImage(
                layout.WidthPx!.Value,
                layout.HeightPx!.Value,
                new ColorSettingEntry
                {
                    Color1 = "#000000",
                    FillType = ColorFillType.Solid
                },
                SKEncodedImageFormat.Png,
                100);
            ResultImageSrc = $"data:image/png;base64,{Convert.ToBase64String(pngBytes)}";
        }
        catch
        {
            ResultImageSrc = string.Empty;
        }
        StateChanged?.Invoke();
    }
    private void OnSessionSyncedToCloud(object? a, SessionResultEntity e)
    {
        // Fired once the result has its cloud object; the QR code links to the cloud result page.
        if (e == null) return;
        // A repeat event for the session whose QR already exists only re-renders.
        if (_isSessionQrReady && e.LocalId == _currentSessionLocalIdForQr) { StateChanged?.Invoke(); return; }
        var currentLocal = _cachedSession ?? _sessionManager.CurrentResult;
        // Events for another session are ignored; with no current session at all, a QR is still
        // built for the event's session.
        if (currentLocal != null && e.LocalId != currentLocal.LocalId) return;
        GenerateQr(e);
    }
    private void TryGenerateQrIfReady()
    {
        var session = _cachedSession ?? _sessionManager.CurrentResult;
        // Skips when a QR is already marked ready, whichever session it belongs to, or when the
        // session has no cloud object yet.
        if (session == null || _isSessionQrReady || !session.IsCloudObjectExist)
            return;
        GenerateQr(session);
    }
    private void GenerateQr(SessionResultEntity session)
    {
        if (session == null || !session.IsCloudObjectExist)
            return;

        string qrText;
        try
        {
            // If building the URL throws or gives a blank string, no QR is made and the spinner
            // stays.
            qrText = session.GetResultPageUrl();
        }
        catch
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(qrText))
            return;

        // Black on white PNG; a null result leaves the source empty, yet the session is still
        // marked as having its QR.
        _qrBytes = BarcodeGenerator.GenerateQrPng(qrText, System.Drawing.Color.Black, System.Drawing.Color.White);
        ResultQrImageSrc = _qrBytes != null ? $"data:image/png;base64,{Convert.ToBase64String(_qrBytes)}" : string.Empty;
        _isSessionQrReady = true;
        _currentSessionLocalIdForQr = session.LocalId;
		// Counts as a QR share each time a code is generated, not each time it is scanned.
		_telemetry.Event("share"); _telemetry.Set("shareMethod", "QR"); _telemetry.Log("share", ("method", "QR"));
		StateChanged?.Invoke();
    }
    // A failed session shows the error overlay; a successful one needs no action here.
    private void OnSessionCompleted(object? a, SessionResultEntity e)
    {
        if (e == null) return;
        // Only failures change the screen; a successful completion leaves the result as it is.
        if (e.ResultCode != SessionResultCode.Success)
        {
            if (!string.IsNullOrWhiteSpace(e.Message))
                System.Diagnostics.Trace.WriteLine($"[AIERR][guest] resultCode={e.ResultCode} detail={e.Message}");
            // Drop the cached session so the failed media is not repainted.
            _cachedSession = null;
            // Hides the loading state and shows the localized error texts, falling back to
            // English.
            _isErrorStatus = true;
            _isResultLoadingVisible = false;
            _errorTitleText = LocalizationService.GetValue("Error", "Settings") ?? "Error";
            _errorDescText = LocalizationService.GetValue("AiErrorGeneric", "Settings") ?? "An error occurred during the process. Please try again.";
            StateChanged?.Invoke();
        }
    }
    public string DefaultCountryCode
    {
        get
        {
            var fromSettings = _settingsService.GetValue<string?>("SmsCountryCode");
            // A non-blank setting is trimmed and used; otherwise the dial code comes from the
            // device region.
            return !string.IsNullOrWhiteSpace(fromSettings)
                ? fromSettings!.Trim()
                : CountryDialCodes.FromOsRegion();
        }
    }
    public string DefaultCountryIso
    {
        get
        {
            // Preferred: the exact selection, so a shared dial code keeps its flag.
            var selected = CountryDialCodes.CountryFromIso2(_settingsService.GetValue<string?>("SmsCountryIso"));
            // The stored ISO code is used only when its dial code matches the effective one, so a
            // stale ISO setting is ignored.
            if (selected != null && selected.DialCode == DefaultCountryCode) return selected.Iso2;
            // No code setting: follow the device's own region.
            if (string.IsNullOrWhiteSpace(_settingsService.GetValue<string?>("SmsCountryCode")))
            {
                var system = CountryDialCodes.FromOsRegionCountry();
                if (system != null) return system.Iso2;
            }
            // The last fallback looks the country up by dial code and gives an empty string when
            // none matches.
            return CountryDialCodes.FromDialCode(DefaultCountryCode)?.Iso2 ?? "";
        }
    }
    public IReadOnlyList<CountryDialCodes.Country> Countries => CountryDialCodes.All;
    private async Task BuildAndSendSmsAsync(string fullPhoneNumber)
    {
        try
        {
            // The SMS text carries the {{cloud_link}} token, which is replaced by the session's cloud link.
			await _smsService.EnsureConnectedProviderLoadedAsync();
			var template = _settingsService.GetValue<string>("SmsMessageTemplate");
			// A blank template becomes just the link token; a template without the token gets it
			// on a new line. For example "Thanks!  " becomes "Thanks!\n{{cloud_link}}". The
			// doubled braces in the interpolated string produce the literal token.
			var msgTemplate = string.IsNullOrWhiteSpace(template)
				? "{{cloud_link}}"
				: (template!.Contains("{{cloud_link}}", StringComparison.OrdinalIgnoreCase)
					? template
					: $"{template.TrimEnd()}\n{{{{cloud_link}}}}");
            var session = _cachedSession ?? _sessionManager.CurrentResult;
            // Reload to pick up the current CloudIds.
            if (session != null)
            {
                // Reloads by local id; a null reload keeps the session already held.
                var reloaded = _sessionManager.Reload(session.LocalId);
                if (reloaded != null) session = reloaded;
            }
            // Uses the session's last media, not the one being viewed.
            var sms_media = session?.ResultMedias?.LastOrDefault();
            if (session == null)
            {
                ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
                {
                    Title = _texts.Get("ShareFailed"),
                    Message = _texts.Get("ShareFailedMessage")
                });
                _telemetry.Event("share_failed");
				_telemetry.Log("share_failed", ("method", "SMS"), ("error", "NoSession"));
				return;
            }
            // Refuses to send until that media has a cloud id, since the link would point nowhere;
            // the alert texts come from guest texts and may be null.
            if (string.IsNullOrEmpty(sms_media?.CloudId))
            {
				ShowAlertRequested?.Invoke(this, new ShowAlertEventArgs
                {
                    Title = _texts.Get("ShareFailed"),
                    Message = _texts.Get("ShareFailedMessage")
                });
                _telemetry.Event("share_failed");
				_telemetry.Log("share_failed", ("method", "SMS"), ("error", "MediaNotSynced"));
				return;
            }
            var request = _smsService.BuildSmsRequest(fullPhoneNumber, msgTemplate);
            // The telemetry "share" event is logged once the result object exists; delivery
            // success is logged separately.
            var result = _smsService.GenerateSmsResult(request, session);
            _telemetry.Event("share"); _telemetry.Set("shareMethod", "SMS"); _telemetry.Log("share", ("method", "SMS"));
			TrackSmsDelivery(result);
        }
        catch (Exception ex)
        {
            _telemetry.Event("share_failed");
			_telemetry.Log("share_failed", ("method", "SMS"), ("error", ex.GetType().Name));
		}
	}
	// Logs the SMS outcome now if already completed, otherwise once it completes.
	private void TrackSmsDelivery(SmsResultLocalEntity? result)
	{
		// Nothing is logged when the service returns no result.
		if (result == null) return;
		// The SMS outcome is logged immediately if it is already completed; otherwise on the
		// completion event.
		if (result.Status == SmsResultLocalStatus.Completed) LogSmsResult(result);
		else result.SmsCompleted += OnSmsCompleted;
	}
	private void LogSmsResult(SmsResultLocalEntity result)
	{
		// Any result code other than Success is logged as a send failure, with the message trimmed
		// to 160 characters.
		bool ok = result.ResultCode == SmsResultCode.Success;
		_telemetry.Event(ok ? "sms_sent" : "sms_send_failed");
		_telemetry.Log(ok ? "sms_sent" : "sms_send_failed", ("result_code", result.ResultCode.ToString()), ("message", TrimTel(result.Message)));
	}
	private void OnSmsCompleted(object? sender, EventArgs e)
	{
		if (sender is not SmsResultLocalEntity entity) return;
		// Unsubscribes before logging, so each entity logs at most once.
		entity.SmsCompleted -= OnSmsCompleted; // one-shot per entity
		LogSmsResult(entity);
	}

    private async Task BuildAndSendEmailAsync(string email)
    {
        try
        {
            // The request is built before the session is read; the displayed media, not the last
            // one, goes into the email.
            var request = await _emailService.BuildEmailRequestAsync(email);
            var session = _cachedSession ?? _sessionManager.CurrentResult;
            var result = _emailService.GenerateEmailResult(request, session, GetCurrentMedia());
            _telemetry.Event("share"); _telemetry.Set("shareMethod", "Email"); _telemetry.Log("share", ("method", "Email"));
			TrackEmailDelivery(result);
		}
		catch (Exception ex)
        {
            _telemetry.Event("share_failed");
			_telemetry.Log("share_failed", ("method", "Email"), ("error", ex.GetType().Name));
		}
	}

	// Logs the email outcome once, whether it is already completed or completes later.
	private void TrackEmailDelivery(EmailResultLocalEntity? result)
	{
		if (result == null) return;
		// The flag captured by both local functions makes sure a single outcome is logged even
		// when the event and the second status check both see completion.
		bool logged = false;
		void Log(EmailResultLocalEntity entity)
		{
			if (logged) return;
			logged = true;
			var name = entity.ResultCode == EmailResultCode.Success ? "email_sent" : "email_send_failed";
			_telemetry.Event(name);
			_telemetry.Log(name, ("result_code", entity.ResultCode.ToString()), ("provider", entity.Request?.Provider.ToString() ?? ""));
		}
		void OnCompleted(object? sender, EventArgs e)
		{
			// Unsubscribes on first completion; the sender is preferred, with the captured result
			// as fallback.
			result.EmailCompleted -= OnCompleted;
			Log(sender as EmailResultLocalEntity ?? result);
		}
		if (result.Status == EmailResultLocalStatus.Completed) { Log(result); return; }
		result.EmailCompleted += OnCompleted;
		// Re-check after subscribing: the result could complete between the check above and the subscription.
		if (result.Status == EmailResultLocalStatus.Completed) { result.EmailCompleted -= OnCompleted; Log(result); }
	}

    private Task RefreshMediaAsync()
    {
        // Recomputed first so the media choice below matches the current index.
        UpdateVideoVisibilityFromCache();
        int localId = GetCurrentMediaLocalId();
        // With no valid media, only a re-render is raised; the current sources are left untouched.
        if (localId <= 0)
        {
            StateChanged?.Invoke();
            return Task.CompletedTask;
        }
        // Both sources are cleared before being set again, so a switch from video to image can't
        // leave a stale stream.
        ResultImageSrc = string.Empty;
        ResultVideoSrc = string.Empty;
        if (localId > 0)
        {
            if (_isResultVideoVisible)
            {
                var coverLocalId = _videoService.Repository.GetById(localId)?.CoverImageLocalId ?? 0;
                ResultImageSrc = coverLocalId > 0
                    ? _mediaHelper.GetMediaSrcFullSize(coverLocalId)
                    : _mediaHelper.GetVideoCoverSrc(localId);
            }
            else
            {
                ResultImageSrc = _mediaHelper.GetMediaSrcFullSize(localId);
                if (string.IsNullOrWhiteSpace(ResultImageSrc))
                    ResultImageSrc = _mediaHelper.GetMediaSrc(localId, GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Image);
            }
        }
        // The stream URL is set only when the loading overlay is off; while loading, a video shows
        // its cover image only.
        if (_isResultVideoVisible && localId > 0 && !_isResultLoadingVisible)
        {
            ResultVideoSrc = _mediaHelper.GetVideoStreamUrl(localId);
        }
        // Tracking is rebound after every refresh so the sync progress follows the displayed
        // media.
        RefreshTrackedMediaEntity();
        StateChanged?.Invoke();
        return Task.CompletedTask;
    }

    // Tracks the cloud sync status of the currently displayed media so the page can show its progress.
    private void RefreshTrackedMediaEntity()
    {
        // The old subscription is removed before the new entity is looked up, so a lookup failure
        // leaves nothing subscribed.
        if (_trackedMediaEntity != null)
            _trackedMediaEntity.SyncStatusUpdated -= OnTrackedMediaSyncStatusUpdated;
        _trackedMediaEntity = null;
        var currentMedia = GetCurrentMedia();
        if (currentMedia == null || currentMedia.LocalId <= 0) return;
        CloudSyncableObject? entity;
        // Every non-video type is looked up in the image repository.
        if (currentMedia.MediaType != MediaType.Video)
            entity = _imageService.Repository.GetById(currentMedia.LocalId);
        else
            entity = _videoService.Repository.GetById(currentMedia.LocalId);
        if (entity == null) return;
        _trackedMediaEntity = entity;
        _trackedMediaEntity.SyncStatusUpdated += OnTrackedMediaSyncStatusUpdated;
    }
    private void OnTrackedMediaSyncStatusUpdated(object? sender, EventArgs e)
        => StateChanged?.Invoke();
    private int GetCurrentMediaLocalId()
    {
        var currentSession = _cachedSession ?? _sessionManager.CurrentResult;
        var medias = currentSession?.ResultMedias;
        // Returns 0 for no session, an empty list or an index out of range; callers treat 0 as
        // nothing to show.
        if (medias == null || medias.Count == 0) return 0;
        if (_currentResultIndex < 0 || _currentResultIndex >= medias.Count) return 0;
        return medias[_currentResultIndex]?.LocalId ?? 0;
    }
    private SessionResultMediaInfo? GetCurrentMedia()
    {
        var currentSession = _cachedSession ?? _sessionManager.CurrentResult;
        var medias = currentSession?.ResultMedias;
        // Null in the same cases as GetCurrentMediaLocalId returns 0.
        if (medias == null || medias.Count == 0) return null;
        if (_currentResultIndex < 0 || _currentResultIndex >= medias.Count) return null;
        return medias[_currentResultIndex];
    }
    private void UpdateVideoVisibility()
    {
        var medias = _sessionManager.CurrentResult?.ResultMedias;
        if (medias == null || _currentResultIndex >= medias.Count)
        {
            _isResultVideoVisible = false;
            return;
        }
        _isResultVideoVisible = medias[_currentResultIndex]?.MediaType == MediaType.Video;
    }
    private void UpdateVideoVisibilityFromCache()
    {
        // Takes the cached session first, like the other media lookups; a negative or too-large
        // index hides the video.
        var medias = (_cachedSession ?? _sessionManager.CurrentResult)?.ResultMedias;
        if (medias == null || _currentResultIndex < 0 || _currentResultIndex >= medias.Count)
        {
            _isResultVideoVisible = false;
            return;
        }
        _isResultVideoVisible = medias[_currentResultIndex]?.MediaType == MediaType.Video;
    }
    public void Dispose()
    {
        // The media helper cache is cleared first, then every subscription from the constructor
        // and the tracked entity is removed, so no handler keeps this instance alive.
        _mediaHelper.ClearCache();
        if (_trackedMediaEntity != null)
        {
            _trackedMediaEntity.SyncStatusUpdated -= OnTrackedMediaSyncStatusUpdated;
            _trackedMediaEntity = null;
        }
        _sessionManager.ResultReady -= OnResultRenderCompleted;
        _sessionManager.PreviewReady -= OnPreviewRenderCompleted;
        _sessionManager.SessionStarted -= OnSessionTemplateSelected;
        _sessionManager.Completed -= OnSessionCompleted;
        _sessionManager.CloudReady -= OnSessionSyncedToCloud;
        _printerService.CombineStatusChanged -= OnCombineStatusChanged;
        _printerService.PrintCountsRefreshed -= OnPrintCountsRefreshed;
		if (_branding != null)
			_branding.BrandingChanged -= OnBrandingChanged;
    }
}
