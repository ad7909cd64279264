/*
 * Supplies the booth's welcome and pause screens with theme colors and layout strings, which are
 * read from settings on every access. It also resolves logo, background and attention-grabber
 * media URLs, builds gallery button thumbnails and runs a live camera preview. The constructor
 * subscribes to settings, branding, pause and gallery events, loads each media URL once and starts
 * an MJPEG server; the event handlers reload the affected media and raise StateChanged so the page
 * re-renders. StartCameraPreviewAsync subscribes to the selected camera's frames and follows later
 * camera changes. Each frame updates a debounced rotation and a flip state, sends a transform to
 * JS when either changes, and pushes the bytes to the MJPEG server on a background task, raising
 * FirstFrameReceived once per subscription. SetJSRuntime must be called before brightness and
 * transform updates can reach the page, and Dispose removes every subscription and disposes the
 * server.
 */
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Models.ViewModels;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.JSInterop;
using System;
using System.Collections.Specialized;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// ViewModel for booth page chrome — home screen background, theme colors, and settings-driven UI.
/// </summary>
public sealed class BoothChromeViewModel : IBoothChromeSource, IDisposable
{
    /// <summary>
    /// Raised whenever something the page renders may have changed, including on every setting
    /// change, since most properties re-read settings each time they are accessed.
    /// </summary>
    public event Action? StateChanged;
    /// <summary>
    /// Raised once per camera subscription, after the first frame has been handed to the MJPEG
    /// server; it is invoked from a thread-pool task, not the UI thread.
    /// </summary>
    public event Action? FirstFrameReceived;

    public string LogoMediaSrc { get; private set; } = string.Empty;
    /// <summary>
    /// Starts at the sample background and is replaced by LoadBackgroundMedia in the constructor,
    /// so the value can become empty if nothing resolves.
    /// </summary>
    public string BackgroundMediaSrc { get; private set; } = BoothBackgroundDefaults.Sample;
    public string AttentionGrabberMediaSrc { get; private set; } = string.Empty;
    public string PauseBackgroundMediaSrc { get; private set; } = string.Empty;


    private readonly ISettingsService _settingsService;
    /// <summary>
    /// The services from here down to _branding are optional; when one is null, the features that
    /// depend on it resolve to empty media, zero counts or no-ops instead of failing.
    /// </summary>
    private readonly SessionManagerService? _sessionManager;
    private readonly AppPauseManager? _pauseManager;
    private readonly FileTypeMauiMapper? _fileTypeMapper;
    private readonly BlazorMediaHelperService? _mediaServer;
    private readonly ICaptureService? _captureService;
    private readonly IBrandingHelper? _branding;
    private readonly IAppTelemetry _telemetry;
    private readonly IGuestContentTexts _texts;
    private readonly ICaptureFlowNavigator _flow;
    private readonly IUiDispatcher _uiDispatcher;
    /// <summary>
    /// Null until SetJSRuntime is called; brightness and preview-transform calls silently do
    /// nothing while it is null.
    /// </summary>
    private IJSRuntime? _js;

    private bool _isPaused;
    /// <summary>
    /// Evaluated once, when the type is first used, and shared by all instances.
    /// </summary>
    private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;

    private CameraMjpegServer? _mjpegServer;

    /// <summary>
    /// Static, so a dismissal in one instance hides the grabber in every later instance until
    /// ResetForNewMainAppSession clears it.
    /// </summary>
    private static bool _attentionGrabberShownThisAppSession;
    private bool _attentionGrabberDismissed;

    private ICaptureDevice? _subscribedCamera;
    /// <summary>
    /// Written by start/stop on the caller's thread and read in OnSelectedCameraChanged, hence
    /// volatile.
    /// </summary>
    private volatile bool _previewActive;
    /// <summary>
    /// 0/1 guard set with Interlocked so only one frame push runs at a time; frames arriving during
    /// a push are dropped, not queued.
    /// </summary>
    private int _pushingFrame;
    /// <summary>
    /// 0/1 latch so FirstFrameReceived fires at most once until SubscribePreviewTo resets it for a
    /// new camera.
    /// </summary>
    private int _firstFrameFired;
    /// <summary>
    /// Rotation in degrees that is currently applied to the preview, as reported by the camera
    /// frames after debouncing.
    /// </summary>
    private int _previewRotation;

    /// <summary>
    /// Candidate rotation that is being counted toward RotationStabilityFrames; -1 means no
    /// candidate yet.
    /// </summary>
    private int _pendingRotation = -1;
    private int _pendingRotationCount;

    /// <summary>Frames of a new angle that must repeat before it is made official.</summary>
    private const int RotationStabilityFrames = 15;

    /// <summary>Last flip state sent to JS: bit 0 = horizontal, bit 1 = vertical; 255 = not yet known.</summary>
    private byte _previewFlipPacked = 255;

    public BoothChromeViewModel(
        ISettingsService settingsService,
        ICaptureFlowNavigator flow,
        IGuestContentTexts texts,
        IAppTelemetry telemetry,
        IUiDispatcher uiDispatcher,
        SessionManagerService? sessionManager = null,
        AppPauseManager? pauseManager = null,
        FileTypeMauiMapper? fileTypeMapper = null,
        BlazorMediaHelperService? mediaServer = null,
        ICaptureService? captureService = null,
        IBrandingHelper? branding = null)
    {
        // Only the first five services are required.
        _settingsService = settingsService;
        _flow = flow;
        _texts = texts;
        _telemetry = telemetry;
        _uiDispatcher = uiDispatcher;
        _sessionManager = sessionManager;
        _pauseManager = pauseManager;
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;
        _captureService = captureService;
        _branding = branding;

        // Branding changes reload only the logo, through OnBrandingChanged.
        if (_branding != null)
            _branding.BrandingChanged += OnBrandingChanged;

        _settingsService.AnyValueChanged += OnAnySettingChanged;

        // Last saved sensor rotation; updated later from the preview frames.
        _previewRotation = _settingsService.GetValue<int?>("CameraSensorRotation") ?? 0;

        // Initial pause state is copied here, so a page created while the app is paused opens on
        // the pause screen.
        if (_pauseManager != null)
        {
            _pauseManager.PauseStateChanged += OnPauseStateChanged;
            _isPaused = _pauseManager.IsPaused;
        }

        if (_sessionManager != null)
        {
            _sessionManager.SessionResultsGalleryOfEvent.CollectionChanged += OnGalleryCollectionChanged;
        }

        // Order matters: LoadPauseBackgroundMedia falls back to BackgroundMediaSrc, so the welcome
        // background must be loaded first.
        LoadBackgroundMedia();
        LoadLogoMedia();
        LoadPauseBackgroundMedia();
        LoadAttentionGrabberMedia();

        // The server exists from construction until Dispose, so UseMjpegStream is true for the
        // whole life of the instance.
        _mjpegServer = new CameraMjpegServer();
        _mjpegServer.Start();
    }

    public void SetJSRuntime(IJSRuntime js) => _js = js;

    /// <summary>
    /// Becomes false after Dispose sets _mjpegServer to null.
    /// </summary>
    public bool UseMjpegStream => _mjpegServer != null;

    public string? MjpegStreamUrl => _mjpegServer?.StreamUrl;

    public string BackgroundColorStyle =>
        BoothTheme.BackgroundColorStyle(_settingsService);

    public string BackgroundColor => BoothTheme.BackgroundColor(_settingsService);

    public string PrimaryColor => BoothTheme.PrimaryColor(_settingsService);

    public string SecondaryColor => BoothTheme.SecondaryColor(_settingsService);

    public string ButtonTextColor => BoothTheme.ButtonTextColor(_settingsService);

    public string ButtonBgColor => BoothTheme.ButtonBgColor(_settingsService);

    public string CountdownColor => BoothTheme.CountdownColor(_settingsService);

    /// <summary>Primary + Button Background as raw "r,g,b" tuples for rgba() in CSS.</summary>
    public string PrimaryColorRgb => BoothTheme.HexToRgbTuple(PrimaryColor);
    public string ButtonBgColorRgb => BoothTheme.HexToRgbTuple(ButtonBgColor);

    public string ButtonBgCss => BoothTheme.ButtonBgCss(_settingsService);
    public string AccentGradientCss => BoothTheme.AccentGradientCss(_settingsService);
    public string CtaGradientCss => BoothTheme.CtaGradientCss(_settingsService);

    /// <summary>
    /// -1 means no corner position is set; values of 0 and above are handed to ScreenLayoutHelper
    /// as a layout position.
    /// </summary>
    public int CamPos => _settingsService.GetValue<int?>("WelcomeCamPos") ?? -1;
    public string CamFillMode => _settingsService.GetValue<string>("WelcomeCamFillMode") ?? "Cover";
    public bool CamFullscreen => CamFillMode == "Fullscreen";
    public bool CamFit => CamFillMode == "Fit";

    public bool CamFsEnabled => _settingsService.GetValue<bool?>("WelcomeCamFsEnabled") ?? true;

    /// <summary>
    /// Example: with CamPos -1 and fill mode "Cover", the preview is hidden; with CamPos -1, fill
    /// mode "Fit" and WelcomeCamFsEnabled true, it is shown.
    /// </summary>
    public bool IsLiveCameraVisible => CamPos >= 0
        || ((CamFullscreen || CamFit) && CamFsEnabled);

    /// <summary>
    /// Canlı önizlemenin görünürlüğü (opacity) — WelcomeLivePreviewOpacity, %0..%100 →
    /// 0..1. 50 → yarı saydam, 100 → tam opak.
    /// </summary>
    public double LivePreviewOpacity =>
        (_settingsService.GetValue<int?>("WelcomeLivePreviewOpacity") ?? 100) / 100.0;

    /// <summary>
    /// Builds the inline CSS for the preview box: full-screen and fit modes ignore CamPos, while
    /// the positioned mode sizes a box one third of the viewport high whose aspect follows the
    /// combined rotation.
    /// </summary>
    public string GetCameraStyle()
    {
        var surface = "background: rgba(0,0,0,0.15); border: 1px solid rgba(255,255,255,0.45);";

        if (CamFullscreen)
            return $"position: absolute; inset: 0; {surface}";

        // Ekrana sığdır (Fit): kenardan 4% boşluk
        if (CamFit)
            return $"position: absolute; inset: 4%; border-radius: 8px; {surface}";

        // Sensor rotation plus the user's chosen rotation, e.g. 270 + 180 = 450, and 450 % 360 =
        // 90, which counts as portrait.
        var totalDeg = (_previewRotation + UserRotationDegrees) % 360;
        var portraitPos = totalDeg == 90 || totalDeg == 270;
        // On a phone held upright with a landscape preview, the position helper is told to use its
        // mobile-portrait placement.
        var mobilePortrait = _isMobile && ScreenIsPortrait && !portraitPos;

        var posStyle = ScreenLayoutHelper.GetElementPositionStyle(CamPos, "2.5%", "3.5%", mobilePortrait);

        var ratioCss = portraitPos ? "9/16" : "16/9";
        // The height is fixed and the width is derived from aspect-ratio, so a rotated feed gets a
        // tall 9/16 box of the same height.
        return $"{posStyle} height: 33.333vh; aspect-ratio: {ratioCss}; width: auto; border-radius: 8px; {surface}";
    }

    private static bool ScreenIsPortrait
    {
        get
        {
            var display = DeviceDisplay.Current.MainDisplayInfo;
            // A square display counts as portrait.
            return display.Height >= display.Width;
        }
    }

    
    public int LogoPos => _settingsService.GetValue<int?>("WelcomeLogoPos") ?? -1;
    public string LogoSize => _settingsService.GetValue<string>("WelcomeLogoSize") ?? "Medium";

    /// <summary>
    /// Any size other than "Large" or "Small", including unknown strings, maps to the medium 44px.
    /// </summary>
    public string LogoSizePx => LogoSize switch
    {
        "Large" => "60px",
        "Small" => "32px",
        _ => "44px"
    };

    /// <summary>
    /// Passes the locally resolved event logo to the branding helper when there is one; otherwise
    /// uses it directly. Any exception clears the logo instead of propagating.
    /// </summary>
    private void LoadLogoMedia()
    {
        try
        {
            var eventLogoSrc = ResolveEventLogoSrc();
            if (_branding != null)
            {
                LogoMediaSrc = _branding.ResolveLogoSrc(
                    LogoUsage.Event, // Welcome ekranı her zaman Event logosunu kullanır
                    LogoOrientation.Square,
                    eventLogoSrc);
            }
            else
            {
                LogoMediaSrc = eventLogoSrc ?? string.Empty;
            }
        }
        catch
        {
            LogoMediaSrc = string.Empty;
        }
    }

    /// <summary>Resolve Event Logo (local file > null).</summary>
    private string? ResolveEventLogoSrc()
    {
        try
        {
            // A LocalId below 0 means no logo file is set; a missing processor, a missing file
            // record or a missing file on disk also yields null.
            var setting = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
            if (setting is null || setting.LocalId < 0)
                return null;

            var extService = _fileTypeMapper?.GetFileProcessorService(setting.Type);
            var file = extService?.GetFile(setting.LocalId);
            if (file is null || !FileHelper.Exists(file.LocalPath))
                return null;

            var mimeType = file.MimeType ?? "image/png";
            // Registers the file with the media server under a fixed key and returns the URL it
            // gives back, or null when there is no media server.
            return _mediaServer?.RegisterFile("logo_welcome_rt", file.LocalPath, mimeType);
        }
        catch
        {
            return null;
        }
    }

    private void OnBrandingChanged(object? sender, EventArgs e)
    {
        // The branding event may arrive off the UI thread, so the reload and StateChanged are
        // posted to the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            LoadLogoMedia();
            StateChanged?.Invoke();
        });
    }

    /// <summary>True when the current background entry is a video file (MediaType == VideoFile).</summary>
    public bool IsBackgroundVideo { get; private set; }

    /// <summary>True when there is a file available that can serve the background — URL or file.</summary>
    public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);

    /// <summary>Welcome background opacity — WelcomeBgOpacity, %0..%100 → CSS opacity 0..1;
    /// falls back to UIBackgroundOpacity, then 20.</summary>
    public double WelcomeBgOpacity
    {
        get
        {
            var welcomeOpacity = _settingsService.GetValue<int?>("WelcomeBgOpacity");
            // Example: WelcomeBgOpacity unset and UIBackgroundOpacity 40 gives 0.4; both unset
            // gives 0.2.
            var uiOpacity = welcomeOpacity ?? _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
            return uiOpacity / 100.0;
        }
    }

    private void LoadBackgroundMedia()
    {
        // The shared resolver returns both the URL and whether it is a video, so the two
        // properties are always set together.
        var background = BoothBackgroundResolver.Resolve(_settingsService, _fileTypeMapper, _mediaServer, "WelcomeScreenBackground");
        BackgroundMediaSrc = background.Src;
        IsBackgroundVideo = background.IsVideo;
    }

    /// <summary>
    /// Both keys can affect the welcome background, and the pause background falls back to it, so
    /// either one triggers reloading both.
    /// </summary>
    private static bool IsBackgroundKey(string key) =>
        key == "WelcomeScreenBackground" || key == "UIDefaultBackground";

    /// <summary>
    /// Clears the static flag only; an instance's own _attentionGrabberDismissed stays set.
    /// </summary>
    public static void ResetForNewMainAppSession() => _attentionGrabberShownThisAppSession = false;

    public bool IsAttentionGrabberVideo { get; private set; }

    /// <summary>Flow axis (this session has not seen it yet) AND tap axis (guest has not dismissed it on this visit).</summary>
    public bool IsAttentionGrabberVisible =>
        !_attentionGrabberDismissed &&
        !_attentionGrabberShownThisAppSession &&
        !string.IsNullOrEmpty(AttentionGrabberMediaSrc);

    /// <summary>
    /// Shows the grabber only when the entry is toggled on, has a LocalId above 0 and points to a
    /// file on disk; any other case, or any exception, clears both the URL and the video flag.
    /// </summary>
    private void LoadAttentionGrabberMedia()
    {
        try
        {
            var fsEntry = _settingsService.GetValue<FileSettingEntry>("WelcomeScreenAttentionGrabberVideo");
            if (fsEntry is null || !fsEntry.IsToggled || fsEntry.LocalId <= 0)
            {
                AttentionGrabberMediaSrc = string.Empty;
                IsAttentionGrabberVideo = false;
                return;
            }

            var extService = _fileTypeMapper?.GetFileProcessorService(fsEntry.Type);
            var file = extService?.GetFile(fsEntry.LocalId);
            if (file is null || !FileHelper.Exists(file.LocalPath))
            {
                AttentionGrabberMediaSrc = string.Empty;
                IsAttentionGrabberVideo = false;
                return;
            }

            var isVideo = fsEntry.Type == FileType.Video;
            // The MIME type falls back by file type when the record has none, and videos and
            // images are registered under separate keys.
            var mimeType = file.MimeType ?? (isVideo ? "video/mp4" : "image/jpeg");
            var registerKey = isVideo ? "attgrab_vid_runtime" : "attgrab_img_runtime";

            AttentionGrabberMediaSrc = _mediaServer?.RegisterFile(registerKey, file.LocalPath, mimeType) ?? string.Empty;
            IsAttentionGrabberVideo = isVideo;
        }
        catch
        {
            AttentionGrabberMediaSrc = string.Empty;
            IsAttentionGrabberVideo = false;
        }
    }

    /// <summary>
    /// Repeated calls are ignored, so telemetry is recorded once per instance; both the per-visit
    /// flag and the static per-session flag are set.
    /// </summary>
    public void DismissAttentionGrabber(string dismissReason = "tap")
    {
        if (_attentionGrabberDismissed) return;
        _telemetry.Event("attention_grabber_dismissed");
        _telemetry.Log("attention_grabber_dismissed", new (string, object)[]
        {
            ("dismiss_reason", dismissReason),
            ("is_attention_grabber_video", IsAttentionGrabberVideo)
        });
        _attentionGrabberDismissed = true;
        _attentionGrabberShownThisAppSession = true;
        StateChanged?.Invoke();
    }

    public bool IsPaused => _isPaused;

    public bool IsPauseScreenEnabled => _settingsService.GetValue<bool?>("PauseScreen") ?? true;

    public string PauseTitle => _settingsService.GetValue<string>("PauseTitle") ?? PauseScreenDefaults.Title;
    public string PauseText => _settingsService.GetValue<string>("PauseText") ?? PauseScreenDefaults.Message;

    public bool IsPauseBackgroundVideo { get; private set; }
    /// <summary>
    /// Usually true even without a dedicated pause background, because LoadPauseBackgroundMedia
    /// copies the welcome background.
    /// </summary>
    public bool HasPauseBackground => !string.IsNullOrEmpty(PauseBackgroundMediaSrc);

    public int PauseLogoPos => _settingsService.GetValue<int?>("PauseLogoPos") ?? -1;
    public string PauseLogoSize => _settingsService.GetValue<string>("PauseLogoSize") ?? "Medium";

    public string PauseLogoSizePx => PauseLogoSize switch
    {
        "Large" => "60px",
        "Small" => "32px",
        _ => "44px"
    };

    public int PauseContentPos => _settingsService.GetValue<int?>("PauseContentPos") ?? 4;
    public string PauseContentAlign => _settingsService.GetValue<string>("PauseContentAlign") ?? "Center";
    /// <summary>
    /// Lower-cases the alignment setting (for example "Center" becomes "center") so it can be used
    /// as a CSS text-align value.
    /// </summary>
    public string PauseContentTextAlign => PauseContentAlign.ToLowerInvariant();

    /// <summary>Pause background opacity — PauseBgOpacity, %0..%100 → CSS opacity 0..1;
    /// falls back to UIBackgroundOpacity, then 20.</summary>
    public double PauseBgOpacity
    {
        get
        {
            var pOpacity = _settingsService.GetValue<int?>("PauseBgOpacity");
            var uiOpacity = pOpacity ?? _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
            return uiOpacity / 100.0;
        }
    }

    /// <summary>
    /// Reads BackgroundMediaSrc, so callers reload the welcome background first when both may have
    /// changed.
    /// </summary>
    private void LoadPauseBackgroundMedia()
    {
        var background = BoothBackgroundResolver.Resolve(_settingsService, _fileTypeMapper, _mediaServer, "PauseScreenBackground");

        // Fallback to welcome background if not set specifically
        if (string.IsNullOrEmpty(background.Src))
        {
            PauseBackgroundMediaSrc = BackgroundMediaSrc;
            IsPauseBackgroundVideo = IsBackgroundVideo;
            return;
        }

        PauseBackgroundMediaSrc = background.Src;
        IsPauseBackgroundVideo = background.IsVideo;
    }

    
    /// <summary>
    /// Same test as HasGalleryItems: true once the event's session-results gallery holds at least
    /// one item.
    /// </summary>
    public bool IsGalleryButtonVisible => (_sessionManager?.SessionResultsGalleryOfEvent?.Count ?? 0) > 0;
    public int GalleryPos => _settingsService.GetValue<int?>("WelcomeGalleryPos") ?? 8;
    public bool GalShowLabels => _settingsService.GetValue<bool?>("WelcomeGalShowLabels") ?? true;
    public string GalSize => _settingsService.GetValue<string>("WelcomeGalSize") ?? "Large";
    public string GalButtonSize => GalSize == "Large" ? "120px" : "90px";
    public string GalleryText => _settingsService.GetValue<string>("GeneralGallery") ?? _texts.Get("Gallery");

    // Thumbnail URLs
    public bool HasGalleryItems => _sessionManager?.SessionResultsGalleryOfEvent?.Count > 0;
    /// <summary>
    /// Takes the item with the lowest OrderId; videos use their cover image and other media the
    /// full-size image. An item with MediaLocalId 0 or less, or an empty gallery, gives an empty
    /// string.
    /// </summary>
    public string GalleryMainThumbnailSrc =>
        _sessionManager?.SessionResultsGalleryOfEvent?
            .OrderBy(x => x.OrderId)
            .FirstOrDefault() is { MediaLocalId: > 0 } item1
        ? (item1.MediaType == MediaType.Video
            ? _mediaServer?.GetVideoCoverSrc(item1.MediaLocalId)
            : _mediaServer?.GetMediaSrcFullSize(item1.MediaLocalId)) ?? string.Empty
        : string.Empty;

    /// <summary>
    /// Same as the main thumbnail but uses the second item by OrderId, and is empty when there are
    /// fewer than two items.
    /// </summary>
    public string GalleryBackThumbnailSrc =>
        _sessionManager?.SessionResultsGalleryOfEvent?
            .OrderBy(x => x.OrderId)
            .ToList() is { Count: >= 2 } list && list[1] is { MediaLocalId: > 0 } item2
        ? (item2.MediaType == MediaType.Video
            ? _mediaServer?.GetVideoCoverSrc(item2.MediaLocalId)
            : _mediaServer?.GetMediaSrcFullSize(item2.MediaLocalId)) ?? string.Empty
        : string.Empty;

    /// <summary>
    /// Records telemetry with the current gallery settings before handing navigation to the flow
    /// navigator.
    /// </summary>
    public void NavigateToGallery()
    {
        _telemetry.Event("welcome_gallery_opened");
        _telemetry.Log("welcome_gallery_opened", new (string, object)[]
        {
            ("gal_size", GalSize ?? string.Empty),
            ("gal_show_labels", GalShowLabels),
            ("has_gallery_items", HasGalleryItems)
        });
        _flow.NavigateTo("gallery");
    }

    
    public bool IsGuestQRVisible => _settingsService.GetValue<bool>("GuestQR");
    public string QrInstructionText => _settingsService.GetValue<string>("QrInstructionText") ?? "Scan the QR to control the session via your phone";

    /// <summary>
    /// Applies the saved brightness of the selected camera to the device and to the page; no camera
    /// gives brightness 0.
    /// </summary>
    public async Task ApplySavedBrightnessAsync()
    {
        if (_js == null)
            return;

        var brightness = _captureService?.GetSelectedCameraBrightness() ?? 0;

        var preview = _captureService?.SelectedCamera;
        // Only calls the device when the value differs from its current preview brightness.
        if (preview != null && preview.PreviewBrightness != brightness)
            preview.SetPreviewBrightness(brightness);

        var dslrNative = preview is IDslrAdvancedSettings;
        // For cameras implementing IDslrAdvancedSettings, the JS side is given 0 instead of the
        // saved value, leaving the adjustment to the camera.
        var jsBrightness = dslrNative ? 0 : brightness;
        try
        {
            await _js.InvokeVoidAsync("CameraPoller.setBrightness", jsBrightness);
        }
        catch
        {
            // Non-critical
        }
    }

    /// <summary>
    /// Marks the preview active before anything else, so a camera selected later is picked up by
    /// OnSelectedCameraChanged even when none is selected yet.
    /// </summary>
    public async Task StartCameraPreviewAsync()
    {
        _previewActive = true;

        if (_captureService != null)
        {
            // Removing before adding keeps the handler attached once, however often this method is
            // called.
            _captureService.SelectedCameraChanged -= OnSelectedCameraChanged;
            _captureService.SelectedCameraChanged += OnSelectedCameraChanged;
        }

        if (_captureService?.SelectedCamera == null)
            return;

        var cam = _captureService.SelectedCamera;
        // Frame subscription happens before live view starts, so the first frames are not missed.
        SubscribePreviewTo(cam);
        try
        {
            await StartLiveViewOrKeepOffForPhotographerAsync(cam);
        }
        catch
        {
            // Non-critical — live view failure should not kill the page
        }
    }

    /// <summary>
    /// While camera-triggered capture is active on a camera that needs live view off,
    /// keeps live view off and prepares the camera for the body shutter; otherwise starts live view.
    /// </summary>
    private Task StartLiveViewOrKeepOffForPhotographerAsync(ICaptureDevice cam)
    {
        if ((_captureService?.IsCameraTriggeredCaptureActive ?? false)
            && cam.CameraTriggeredCaptureNeedsLiveViewOff)
        {
            Trace.WriteLine("[CAMTRIG] fotoğrafçı modu: bu kamerada canlı görüntü gövde düğmesi için kapalı tutuluyor");
            return cam.EnsureReadyForCameraTriggeredCaptureAsync();
        }

        return cam.StartLiveViewAsync();
    }

    /// <summary>
    /// Clears the active flag first so a camera change arriving now is ignored instead of
    /// resubscribing.
    /// </summary>
    public void StopCameraPreview()
    {
        _previewActive = false;
        if (_captureService != null)
        {
            _captureService.SelectedCameraChanged -= OnSelectedCameraChanged;
        }
        UnsubscribePreview();

        if (_captureService?.SelectedCamera == null)
            return;

        // Stopping live view runs in the background without being awaited, so the caller is not
        // blocked by the device.
        _ = Task.Run(async () =>
        {
            try
            {
                await _captureService.SelectedCamera!.StopLiveViewAsync();
            }
            catch
            {
                // Non-critical — preview may already be stopped
            }
        });
    }

    /// <summary>
    /// Resubscribing to the same camera is a no-op and keeps its first-frame and flip state; a
    /// different camera gets fresh state so FirstFrameReceived fires again and the transform is
    /// resent.
    /// </summary>
    private void SubscribePreviewTo(ICaptureDevice cam)
    {
        if (ReferenceEquals(_subscribedCamera, cam))
            return;

        UnsubscribePreview();

        Interlocked.Exchange(ref _firstFrameFired, 0);
        // 255 never equals a real flip value (0–3), so the first frame from the new camera always
        // counts as a flip change and sends the transform.
        _previewFlipPacked = 255;
        cam.PreviewFrameReady += OnPreviewFrame;
        _subscribedCamera = cam;
    }

    private void UnsubscribePreview()
    {
        var current = _subscribedCamera;
        if (current == null)
            return;

        current.PreviewFrameReady -= OnPreviewFrame;
        _subscribedCamera = null;
    }

    /// <summary>
    /// Ignored while no preview is active; otherwise moves the frame subscription to the new camera
    /// and starts its live view without waiting for it.
    /// </summary>
    private void OnSelectedCameraChanged(object? sender, CaptureDeviceInfo deviceInfo)
    {
        var cam = _captureService?.SelectedCamera;
        if (cam == null || !_previewActive)
            return;

        SubscribePreviewTo(cam);

        // Start the live view for the new camera in the background.
        _ = Task.Run(async () =>
        {
            try { await StartLiveViewOrKeepOffForPhotographerAsync(cam); }
            catch { /* non-critical */ }
        });
    }

    /// <summary>
    /// Runs on a thread-pool task. If another push holds the guard, the frame is skipped and
    /// FirstFrameReceived is not considered for it.
    /// </summary>
    private void PushFrame(byte[] data, int dataLen)
    {
        if (Interlocked.CompareExchange(ref _pushingFrame, 1, 0) != 0)
            return;

        try
        {
            _mjpegServer?.PushFrame(data, dataLen);
        }
        finally
        {
            Interlocked.Exchange(ref _pushingFrame, 0);
        }

        // Only the first successful push after a subscription wins this exchange.
        if (Interlocked.CompareExchange(ref _firstFrameFired, 1, 0) == 0)
            FirstFrameReceived?.Invoke();
    }

    /// <summary>
    /// Runs for every frame on the camera's event thread, so it only updates rotation and flip
    /// state and leaves the frame push to a background task.
    /// </summary>
    private void OnPreviewFrame(object? _, PreviewFrame frame)
    {
        var data = frame.Data;
        // A DataLength of 0 or less means the whole buffer is the frame.
        var dataLen = frame.DataLength > 0 ? frame.DataLength : data.Length;
        var flipBits = (byte)((frame.FlipH ? 1 : 0) | (frame.FlipV ? 2 : 0));
        var newFlip = _previewFlipPacked != flipBits;
        if (newFlip) _previewFlipPacked = flipBits;

        var rotationChanged = false;
        // Rotation is debounced: a new angle must repeat in consecutive frames before it is
        // applied.
        if (_previewRotation != frame.RotationDegrees)
        {
            if (frame.RotationDegrees == _pendingRotation)
            {
                // Same as before
                _pendingRotationCount++;
                // Example: current 90, frames say 270: the first frame sets the candidate with
                // count 1, and the fifteenth consecutive 270 reaches 15 and applies it. From 0,
                // the second matching frame applies at once.
                if (_pendingRotationCount >= RotationStabilityFrames || _previewRotation == 0)
                {
                    _previewRotation = frame.RotationDegrees;
                    _pendingRotationCount = 0;
                    rotationChanged = true;
                }
            }
            else
            {
                // New tentative rotation
                _pendingRotation = frame.RotationDegrees;
                _pendingRotationCount = 1;
            }
        }
        else
        {
            // When the frame agrees with the current rotation, the candidate is pinned to it so
            // that a later different angle starts a fresh count at 1.
            _pendingRotation = frame.RotationDegrees;
            _pendingRotationCount = RotationStabilityFrames; // Reset countdown
        }

        if (rotationChanged || newFlip)
            SendPreviewTransform();

        if (rotationChanged)
        {
            StateChanged?.Invoke();
            // Persist so the next start uses the measured rotation.
            _ = _settingsService.SaveSettingAsync("CameraSensorRotation", _previewRotation);
        }

        // Geri kalanı arka plan iş parçacığına devret — olay döngüsü serbest kalır.
        _ = Task.Run(() => PushFrame(data, dataLen));
    }

    /// <summary>
    /// Combines the debounced sensor rotation with the user's rotation, and the frame's flip with
    /// the user's mirror, then applies them through JS on the UI dispatcher without waiting.
    /// </summary>
    private void SendPreviewTransform()
    {
        var js = _js;
        if (js == null) return;

        var cam = _captureService?.SelectedCamera;
        var rot = (_previewRotation + UserRotationDegrees) % 360;
        // Until a frame has reported its flip, the user's mirror setting is used instead.
        var flipH = _previewFlipPacked != 255 ? (_previewFlipPacked & 1) != 0 : UserFlipH;
        var flipV = _previewFlipPacked != 255 ? (_previewFlipPacked & 2) != 0 : UserFlipV;

        var zoom = PreviewTransformJs.CameraZoom(cam);

        var mirror = cam?.PreviewMirror ?? PreviewMirrorMode.None;

        _ = _uiDispatcher.InvokeAsync(async () => await PreviewTransformJs.ApplyAsync(js, rot, flipH, flipV, zoom, mirror));
    }

    /// <summary>
    /// No camera, or any other rotation value, counts as 0 degrees.
    /// </summary>
    private int UserRotationDegrees => _captureService?.SelectedCamera?.Rotation switch
    {
        CameraRotation.Rotate90 => 90,
        CameraRotation.Rotate180 => 180,
        CameraRotation.Rotate270 => 270,
        _ => 0,
    };
    private bool UserFlipH => _captureService?.SelectedCamera?.PreviewMirror == PreviewMirrorMode.MirrorHorizontal;
    private bool UserFlipV => _captureService?.SelectedCamera?.PreviewMirror == PreviewMirrorMode.MirrorVertical;

    private void OnPauseStateChanged(object? sender, bool isPaused)
    {
        // The pause background is reloaded on entering pause only, so it reflects settings at that
        // moment.
        _isPaused = isPaused;
        if (isPaused)
            LoadPauseBackgroundMedia();
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Reloads only the media tied to the changed key, but notifies on every key because theme and
    /// layout properties read settings live.
    /// </summary>
    private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (IsBackgroundKey(e.Key))
        {
            LoadBackgroundMedia();
            LoadPauseBackgroundMedia();
        }
        else if (e.Key == "PauseScreenBackground") LoadPauseBackgroundMedia();

        if (e.Key == "UIDefaultLogo") LoadLogoMedia();

        if (e.Key == "WelcomeScreenAttentionGrabberVideo") LoadAttentionGrabberMedia();

        StateChanged?.Invoke();
    }

    /// <summary>
    /// Gallery visibility and thumbnails are computed on access, so a notification is enough to
    /// refresh them.
    /// </summary>
    private void OnGalleryCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        StateChanged?.Invoke();
    }
    /// <summary>
    /// Detaches every handler attached in the constructor or the preview methods, then disposes and
    /// clears the MJPEG server so no stream URL is offered afterwards.
    /// </summary>
    public void Dispose()
    {
        _settingsService.AnyValueChanged -= OnAnySettingChanged;
        if (_pauseManager != null)
            _pauseManager.PauseStateChanged -= OnPauseStateChanged;
        if (_sessionManager != null)
            _sessionManager.SessionResultsGalleryOfEvent.CollectionChanged -= OnGalleryCollectionChanged;
        if (_branding != null)
            _branding.BrandingChanged -= OnBrandingChanged;
        UnsubscribePreview();
        if (_captureService != null)
        {
            _captureService.SelectedCameraChanged -= OnSelectedCameraChanged;
        }
        _mjpegServer?.Dispose();
        _mjpegServer = null;
    }
}
