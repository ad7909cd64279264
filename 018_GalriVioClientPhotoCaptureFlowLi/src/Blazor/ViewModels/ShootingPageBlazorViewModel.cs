/*
 * Backs the shooting page of the capture flow. It turns capture-screen settings into styles, texts
 * and flags, exposes the session's slots and the camera preview state, and wraps cancel, continue,
 * retake and stop-recording as commands. The page learns of changes only through StateChanged and
 * the other events. These are raised from setting changes, session events, the camera's recording
 * and stall events, and local capture completion. SetJSRuntime must be called before transform
 * calls have any effect, and the page may set a continue handler that replaces direct acceptance.
 * Every subscription taken in the constructor or during capture is released in Dispose.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.JSInterop;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Çekim ekranının (ShootingPage) durumu: çekim ekranı ayarları (Capture*), oturumun çekim yuvaları,
/// kamera önizlemesi ve çekim/onay komutları. Sayfa başına bir örnek; sayfa kapanınca Dispose edilir.
/// </summary>
public sealed class ShootingPageBlazorViewModel : IDisposable
{
    private readonly ISettingsService _settings;
    private readonly SessionManagerService _session;
    private readonly ICaptureFlowNavigator _flow;
    private readonly IGuestContentTexts _texts;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// The optional services below may be null; every use goes through ?. or a null check, so the
    /// page still renders without a camera, preview or media server.
    /// </summary>
    private readonly ICaptureService? _capture;
    private readonly IScreenPreviewCamera? _preview;
    private readonly ICameraPermissionService? _permission;
    private readonly RemoteGuestMediaService? _guestMedia;
    private readonly FileTypeMauiMapper? _fileTypeMapper;
    private readonly BlazorMediaHelperService? _mediaServer;
    private readonly TemplateRuntimeLayerBuilder? _templateBuilder;
    /// <summary>
    /// Never null: the constructor turns a missing observer list into an empty one.
    /// </summary>
    private readonly IEnumerable<ICaptureCountdownObserver> _countdownObservers;

    /// <summary>
    /// Null until SetJSRuntime is called; until then ApplySavedTransformAsync returns without doing
    /// anything.
    /// </summary>
    private IJSRuntime? _js;
    /// <summary>
    /// Set by the page. While it is null, Continue accepts the capture directly instead of running
    /// the page's sequence.
    /// </summary>
    private Func<Task>? _playContinueVideo;
    /// <summary>
    /// The camera whose PreviewStallChanged is subscribed; WatchStall keeps at most one such
    /// subscription.
    /// </summary>
    private ICaptureDevice? _subscribedCamera;
    private TemplateRuntimeCanvas? _templateCanvas;

    /// <summary>
    /// Backing fields for the flags below. Their setters raise StateChanged only when a value
    /// really changes. The recording handlers and ResetUIState write the fields directly and raise
    /// the event once for all of them.
    /// </summary>
    private bool _showCancelButton = true;
    private bool _showStopRecording;
    private bool _showRecordingWidget;

    public event Action? StateChanged;
    public event Action? FirstFrameReceived;
    public event Action? CaptureRetryRequested;
    public event Action? SessionCleared;
    public event EventHandler<CaptureResultEntity>? CaptureCompleted;

    public ShootingPageBlazorViewModel(
        ISettingsService settings,
        SessionManagerService session,
        ICaptureFlowNavigator flow,
        IGuestContentTexts texts,
        IAppTelemetry telemetry,
        ICaptureService? capture = null,
        IScreenPreviewCamera? preview = null,
        ICameraPermissionService? permission = null,
        RemoteGuestMediaService? guestMedia = null,
        FileTypeMauiMapper? fileTypeMapper = null,
        BlazorMediaHelperService? mediaServer = null,
        TemplateService? templateService = null,
        IEnumerable<ICaptureCountdownObserver>? countdownObservers = null)
    {
        _settings = settings;
        _session = session;
        _flow = flow;
        _texts = texts;
        _telemetry = telemetry;
        _capture = capture;
        _preview = preview;
        _permission = permission;
        _guestMedia = guestMedia;
        _fileTypeMapper = fileTypeMapper;
        _mediaServer = mediaServer;
        _countdownObservers = countdownObservers ?? [];
        // The template builder needs both services. Without either one, _templateCanvas stays null
        // and template frame preview is off.
        if (templateService != null && mediaServer != null)
            _templateBuilder = new TemplateRuntimeLayerBuilder(templateService, mediaServer);

        CancelCommand = new RelayCommand(() => _flow.CancelSession());
        // The continue handler runs the next slot's whole capture flow, so a second continue (auto
        // confirm, remote) may arrive while it runs; its cancellation must not reach the UI thread.
        ContinueCommand = new AsyncRelayCommand(ContinueAsync,
            AsyncRelayCommandOptions.AllowConcurrentExecutions | AsyncRelayCommandOptions.FlowExceptionsToTaskScheduler);
        // These two use the default options, so the toolkit disables each command while a run of
        // it is still in progress.
        ShootAgainCommand = new AsyncRelayCommand(ShootAgainAsync);
        StopRecordingCommand = new AsyncRelayCommand(StopRecordingAsync);

        // Each of these subscriptions is undone in Dispose; until then, these longer-lived
        // services hold a reference to this view model.
        _settings.AnyValueChanged += OnAnySettingChanged;
        _session.CaptureRetryRequested += OnCaptureRetryRequested;
        _session.SessionCompleted += OnSessionCompleted;
        if (_preview != null)
            _preview.FirstFrameReceived += OnFirstFrame;

        // Loaded once here; later they are reloaded only by the matching setting change or, for
        // the template canvas, by ResetUIState.
        LoadBackgroundMedia();
        LoadLogoMedia();
        LoadTemplateCanvas();
    }

    public void SetJSRuntime(IJSRuntime js)
    {
        // Also handed to the preview camera, when there is one.
        _js = js;
        _preview?.AttachJs(js);
    }

    /// <summary>Onayda Continue'dan sonra (after-capture animasyonu, kabul, sonraki yuva) sayfanın çalıştırdığı iş.</summary>
    public void SetPlayContinueVideoHandler(Func<Task>? handler) => _playContinueVideo = handler;

    #region Commands

    public IRelayCommand CancelCommand { get; }
    public IAsyncRelayCommand ContinueCommand { get; }
    public IAsyncRelayCommand ShootAgainCommand { get; }
    public IAsyncRelayCommand StopRecordingCommand { get; }

    /// <summary>
    /// ContinueCommand allows concurrent runs, so this can start again while an earlier handler
    /// task is still pending.
    /// </summary>
    private Task ContinueAsync()
    {
        // Sayfanın işleyicisi yoksa çekim doğrudan kabul edilir.
        if (_playContinueVideo != null) return _playContinueVideo();
        AcceptCurrentCapture();
        return Task.CompletedTask;
    }

    private async Task ShootAgainAsync()
    {
        _telemetry.Event("capture_shoot_again_clicked");
        // CurrentCaptureIndex is read only after ReCaptureLast completes, so it reflects the
        // session's state after the retake request.
        await _session.ReCaptureLast();
        // A guest retake waits for new media instead of reusing the slot's old one.
        if (IsGuestRemoteCapture) _guestMedia!.ForgetCapture(_session.CurrentCaptureIndex);
    }

    private async Task StopRecordingAsync()
    {
        // The button hides at once, before the camera answers; without a selected camera nothing
        // else happens.
        ShowStopRecording = false;
        var cam = _capture?.SelectedCamera;
        if (cam == null) return;
        try { await cam.StopVideoAsync(); }
        catch { }
    }

    /// <summary>
    /// Onaylanan kareyi kabul eder. Bekleyen yuva varsa oturum ilerletilmez (sayfa sıradaki çekimi başlatır);
    /// son yuvadan sonra tüm kareler onaylanır ve akış sonraki adıma geçer.
    /// </summary>
    public void AcceptCurrentCapture()
    {
        // IsCapturePending reads CaptureResultToComplete, so the session is advanced only once no
        // slot is left open.
        if (IsCapturePending)
        {
            StateChanged?.Invoke();
            return;
        }
        _session.AcceptCapture();
    }

    public void NotifyCaptureCancelClicked() => _telemetry.Event("capture_cancel_clicked");
    public void NotifyReviewCancelClicked() => _telemetry.Event("capture_review_cancel_clicked");
    /// <summary>
    /// Logs the session format together with the slot total and the number of slots that already
    /// hold media.
    /// </summary>
    public void NotifyCaptureFlowStarting() =>
        _telemetry.Log("capture_flow_starting", ("format", _session.SessionFormat), ("slots", TotalCaptureSlots), ("completed", CompletedCaptureCount));

    #endregion

    #region UI state

    public bool ShowCancelButton
    {
        get => _showCancelButton;
        set { if (_showCancelButton == value) return; _showCancelButton = value; StateChanged?.Invoke(); }
    }

    public bool ShowStopRecording
    {
        get => _showStopRecording;
        set { if (_showStopRecording == value) return; _showStopRecording = value; StateChanged?.Invoke(); }
    }

    public bool ShowRecordingWidget
    {
        get => _showRecordingWidget;
        set { if (_showRecordingWidget == value) return; _showRecordingWidget = value; StateChanged?.Invoke(); }
    }

    /// <summary>
    /// Fields are written directly, so one StateChanged covers all three flags and the reloaded
    /// template canvas.
    /// </summary>
    public void ResetUIState()
    {
        _showRecordingWidget = false;
        _showStopRecording = false;
        _showCancelButton = true;
        LoadTemplateCanvas();
        StateChanged?.Invoke();
    }

    #endregion

    #region Theme

    /// <summary>
    /// Theme values are recomputed from settings on every read, so a changed setting shows up on
    /// the next render.
    /// </summary>
    public string BackgroundColorStyle => BoothTheme.BackgroundColorStyle(_settings);
    public string PrimaryColor => BoothTheme.PrimaryColor(_settings);
    public string ButtonBgColor => BoothTheme.ButtonBgColor(_settings);
    public string ButtonTextColor => BoothTheme.ButtonTextColor(_settings);
    public string CountdownColor => BoothTheme.CountdownColor(_settings);
    public string PrimaryColorRgb => BoothTheme.HexToRgbTuple(PrimaryColor);
    public string ButtonBgColorRgb => BoothTheme.HexToRgbTuple(ButtonBgColor);
    public string AccentGradientCss => BoothTheme.AccentGradientCss(_settings);
    public string PrimaryColorCss => BoothTheme.CtaGradientCss(_settings);
    public string ButtonBgCss => BoothTheme.ButtonBgCss(_settings);

    #endregion

    #region Background & logo

    public string BackgroundMediaSrc { get; private set; } = string.Empty;
    public bool IsBackgroundVideo { get; private set; }
    public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);

    /// <summary>CaptureBgOpacity %0..%100 → 0..1; yoksa UIBackgroundOpacity, o da yoksa 20.</summary>
    public double BgOpacity =>
        (_settings.GetValue<int?>("CaptureBgOpacity") ?? _settings.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;

    /// <summary>
    /// Without both the mapper and the media server the background stays empty. A resolver
    /// exception also resets it to no background, so page construction does not stop.
    /// </summary>
    private void LoadBackgroundMedia()
    {
        if (_fileTypeMapper == null || _mediaServer == null) return;
        try
        {
            var background = BoothBackgroundResolver.Resolve(_settings, _fileTypeMapper, _mediaServer, "CaptureScreenExtraBackground");
            BackgroundMediaSrc = background.Src ?? string.Empty;
            IsBackgroundVideo = background.IsVideo;
        }
        catch
        {
            BackgroundMediaSrc = string.Empty;
            IsBackgroundVideo = false;
        }
    }

    public int LogoPos => _settings.GetValue<int?>("CaptureLogoPos") ?? -1;
    public string LogoMediaSrc { get; private set; } = string.Empty;
    public bool HasLogo => !string.IsNullOrEmpty(LogoMediaSrc);

    /// <summary>
    /// Any unknown or missing size falls back to the medium width of 44px.
    /// </summary>
    public string LogoSizePx => (_settings.GetValue<string>("CaptureLogoSize") ?? "Medium") switch
    {
        "Large" => "60px",
        "Small" => "32px",
        _ => "44px"
    };

    /// <summary>
    /// requireToggle is false, so the default logo shows whenever a valid file is set, even if its
    /// toggle is off.
    /// </summary>
    private void LoadLogoMedia()
    {
        LogoMediaSrc = RegisterSettingFile("UIDefaultLogo", "logo_capture_rt", requireToggle: false, out _) ?? string.Empty;
    }

    /// <summary>Ayardaki dosyayı medya sunucusuna kaydeder; dosya yoksa (ya da kapalıysa) null.</summary>
    private string? RegisterSettingFile(string key, string registerKey, bool requireToggle, out bool isVideo)
    {
        // isVideo is set before the try so the out value is defined even when GetValue throws.
        isVideo = false;
        try
        {
            var entry = _settings.GetValue<FileSettingEntry>(key);
            return RegisterFile(entry, registerKey, requireToggle, out isVideo);
        }
        catch
        {
            return null;
        }
    }

    private string? RegisterFile(FileSettingEntry? entry, string registerKey, bool requireToggle, out bool isVideo)
    {
        isVideo = false;
        // A null entry, a LocalId of zero or less, or an untoggled entry when requireToggle is
        // true each return null, with isVideo left false.
        if (entry is null || entry.LocalId <= 0 || (requireToggle && !entry.IsToggled))
            return null;
        // The file is looked up through the processor for the entry's file type; a missing record,
        // or a path absent on disk, returns null.
        var file = _fileTypeMapper?.GetFileProcessorService(entry.Type)?.GetFile(entry.LocalId);
        if (file is null || !FileHelper.Exists(file.LocalPath))
            return null;
        isVideo = entry.Type == FileType.Video;
        // With no stored MIME type, the type comes from the entry: video/mp4 for videos,
        // image/jpeg for everything else.
        var mimeType = file.MimeType ?? (isVideo ? "video/mp4" : "image/jpeg");
        // Registers the local path under registerKey and returns the served source; the result is
        // null when there is no media server.
        return _mediaServer?.RegisterFile(registerKey, file.LocalPath, mimeType);
    }

    #endregion

    #region Texts

    /// <summary>Ayardaki metin; boşsa ya da "[...]" yer tutucusuysa içerik metni.</summary>
    private string Text(string settingKey, string contentKey)
    {
        var text = _settings.GetValue<string>(settingKey);
        // Example: "Smile!" is returned as is, while "[SayCheese]", an empty value or whitespace
        // fall back to the content text. A two-character value such as "[]" is shorter than 3, so
        // it is kept.
        if (!string.IsNullOrWhiteSpace(text) && (text.Length < 3 || text[0] != '[' || text[^1] != ']'))
            return text;
        return _texts.Get(contentKey);
    }

    public string SayCheeseText => Text("ShootingScreenSayCheese", "SayCheese");
    public string CapturePromptText => Text("ShootingScreenLookAtCamera", "LookAtCamera");
    public string ContinueButtonText => Text("ShootingScreenContinue", "Continue");
    /// <summary>
    /// Video and boomerang sessions use the record-again wording; all others use shoot-again.
    /// </summary>
    public string ShootAgainButtonText => IsVideoSession
        ? Text("ShootingScreenRecordAgain", "RecordAgain")
        : Text("ShootingScreenShootAgain", "ShootAgain");
    public string StopRecordingButtonText => Text("ShootingScreenStopRecording", "StopRecording");
    public string CancelButtonText => _texts.Get("Cancel");
    /// <summary>
    /// Every session that is not boomerang, photo sessions included, gets the Video label.
    /// </summary>
    public string RecordingModeLabel => IsBoomerangSession ? _texts.Get("Boomerang") : _texts.Get("Video");

    #endregion

    #region Session

    private string? SessionFormat => _session.SessionFormat;
    /// <summary>
    /// Formats are compared as exact strings; Boomerang counts as a video session.
    /// </summary>
    public bool IsVideoSession => SessionFormat is "Video" or "Boomerang";
    private bool IsBoomerangSession => SessionFormat == "Boomerang";
    public bool IsGifSession => SessionFormat == "Gif";

    /// <summary>
    /// A null thumbnail list from the session reads as empty, so the counts and indexing below
    /// never see null.
    /// </summary>
    public IReadOnlyList<ThumbnailInfo> CapturedThumbnails =>
        (IReadOnlyList<ThumbnailInfo>?)_session.CapturedThumbnails ?? Array.Empty<ThumbnailInfo>();

    public int TotalCaptureSlots => _session.RequestedCaptureCount;
    /// <summary>
    /// Only thumbnails with a positive LocalId count as captured; entries with 0 or less do not.
    /// </summary>
    public int CompletedCaptureCount => CapturedThumbnails.Count(t => t.LocalId > 0);
    /// <summary>
    /// True while the session still holds a capture result waiting to be filled.
    /// </summary>
    public bool IsCapturePending => _session.CaptureResultToComplete != null;

    /// <summary>
    /// Defaults when a setting is unset: auto trigger off, 30 s auto confirm, 5 s countdown, 5 s
    /// recording, result video sound on.
    /// </summary>
    public bool IsAutoTriggerEnabled => _settings.GetValue<bool?>("AutoTrigger") ?? false;
    public int AutoConfirmTimeoutSeconds => _settings.GetValue<int?>("AutoConfirmTimeout") ?? 30;
    public int CountdownTimerSeconds => _settings.GetValue<int?>("CountdownTimerSec") ?? 5;
    public int RecordingDurationSeconds => _settings.GetValue<int?>("VideoDuration") ?? 5;
    public bool IsResultVideoSoundOn => _settings.GetValue<bool?>("SharingVideoSound") ?? true;

    public bool ShowContinueButton => true;
    public bool ShowShootAgainButton => true;
    /// <summary>
    /// CancelPos defaults to 2. The stop button reuses it, but a negative CancelPos falls back to
    /// 2, so the stop button always has a place; for example, -1 gives 2.
    /// </summary>
    public int CancelPos => _settings.GetValue<int?>("CaptureCancelPos") ?? 2;
    public int StopRecordingPos => CancelPos >= 0 ? CancelPos : 2;

    /// <summary>
    /// Sıradaki yuvayı çeker. Yuvanın yerel çekimi tamamlanınca <see cref="CaptureCompleted"/> yayınlanır.
    /// </summary>
    public async Task CaptureAsync()
    {
        // With no slot to fill, nothing is captured or watched.
        var entity = _session.CaptureResultToComplete;
        if (entity == null) return;
        // Completion is watched before the capture starts, so the event cannot fire unobserved;
        // recording events are watched only for video sessions.
        WatchCompletion(entity);
        if (IsVideoSession) WatchRecording(_capture?.SelectedCamera);
        try
        {
            await _session.CaptureAsync();
        }
        finally
        {
            // Recording handlers are detached whether the capture succeeds or throws. The
            // completion watch is not detached here; it stays until it fires or the next
            // WatchCompletion replaces it.
            UnwatchRecording();
        }
    }

    /// <summary>
    /// The single entity whose LocalCaptureCompleted is subscribed, or null.
    /// </summary>
    private CaptureResultEntity? _watchedEntity;

    /// <summary>Tek bir yuva izlenir: başarısız çekimden kalan izleme yeni izlemeden önce bırakılır.</summary>
    private void WatchCompletion(CaptureResultEntity entity)
    {
        UnwatchCompletion();
        _watchedEntity = entity;
        entity.LocalCaptureCompleted += OnLocalCaptureCompleted;
    }

    private void UnwatchCompletion()
    {
        if (_watchedEntity != null) _watchedEntity.LocalCaptureCompleted -= OnLocalCaptureCompleted;
        _watchedEntity = null;
    }

    private void OnLocalCaptureCompleted(object? sender, EventArgs e)
    {
        // The watch is dropped before the event is raised, so a handler that starts the next
        // capture can set up a fresh watch without a double subscription.
        var entity = (CaptureResultEntity)sender!;
        UnwatchCompletion();
        CaptureCompleted?.Invoke(this, entity);
        // Otomatik tetiklemede onay ekranı yok: kare Continue ile kabul edilir.
        if (IsAutoTriggerEnabled) ContinueCommand.Execute(null);
    }

    /// <summary>
    /// The camera whose recording events are subscribed during a video capture, or null.
    /// </summary>
    private ICaptureDevice? _recordingCamera;

    private void WatchRecording(ICaptureDevice? cam)
    {
        UnwatchRecording();
        if (cam == null) return;
        cam.RecordingStarted += OnRecordingStarted;
        cam.RecordingStopped += OnRecordingStopped;
        _recordingCamera = cam;
    }

    private void UnwatchRecording()
    {
        var cam = _recordingCamera;
        if (cam == null) return;
        cam.RecordingStarted -= OnRecordingStarted;
        cam.RecordingStopped -= OnRecordingStopped;
        _recordingCamera = null;
    }

    /// <summary>
    /// Recording hides Cancel and shows the stop button and the widget, all set through fields so a
    /// single StateChanged covers them.
    /// </summary>
    private void OnRecordingStarted(object? sender, EventArgs e)
    {
        _showCancelButton = false;
        _showStopRecording = true;
        _showRecordingWidget = true;
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Cancel is not restored here; ResetUIState brings it back.
    /// </summary>
    private void OnRecordingStopped(object? sender, EventArgs e)
    {
        _showStopRecording = false;
        _showRecordingWidget = false;
        StateChanged?.Invoke();
    }

    #endregion

    #region Guest remote capture

    public bool IsGuestRemoteCapture => _guestMedia?.IsGuestControlling == true;
    /// <summary>
    /// -1 outside guest control, so the page can tell that no guest slot is active.
    /// </summary>
    public int GuestCaptureIndex => IsGuestRemoteCapture ? _session.CurrentCaptureIndex : -1;
    public int GuestCaptureTotal => _session.RequestedCaptureCount;

    /// <summary>
    /// Misafir cihazından gelen medyayla sıradaki yuvayı tamamlar. Bekleyen yuva yoksa ya da yuva
    /// tamamlandıysa true; medya henüz yoksa false.
    /// </summary>
    public async Task<bool> CaptureFromGuestMediaAsync(CancellationToken ct)
    {
        // Without the guest media service there is nothing to wait for, and a negative index means
        // no slot is open; both count as done.
        if (_guestMedia == null) return true;
        var index = _session.CurrentCaptureIndex;
        if (index < 0) return true;
        // Waits for the guest's media for this index; a null answer means there is none yet, and
        // the caller gets false.
        var media = await _guestMedia.WaitForCaptureMediaAsync(index, ct);
        if (media == null) return false;
        var entity = _session.CaptureResultToComplete;
        // Completion is watched here too, so CaptureCompleted fires for guest media just as for a
        // local capture.
        if (entity != null) WatchCompletion(entity);
        return _session.CompleteCurrentCaptureFromMedia(media);
    }

    #endregion

    #region Camera

    public bool UseMjpegStream => _preview?.UseMjpegStream ?? false;
    public string? MjpegStreamUrl => _preview?.MjpegStreamUrl;
    public bool UseCanvasPreview => _preview?.UseCanvasPreview ?? false;
    public int PreviewRotationDegrees => _preview?.RotationDegrees ?? 0;

    /// <summary>
    /// True whenever no camera is selected, including when there is no capture service.
    /// </summary>
    public bool IsCameraUnavailable => _capture?.SelectedCamera == null;
    public bool IsPhotographerModeEnabled => _settings.GetValue<bool?>("PhotographerModeEnabled") ?? false;
    public bool IsCameraTriggeredCaptureActive => _capture?.IsCameraTriggeredCaptureActive ?? false;
    public bool IsCameraTriggeredVideoActive => IsPhotographerModeEnabled && (_capture?.SupportsCameraTriggeredVideo ?? false);
    public bool IsDesktopEditingActive => _capture?.SelectedCamera?.Id?.DeviceType?.Id == CameraTypeId.DesktopEditing;
    /// <summary>
    /// 0 when no camera is selected.
    /// </summary>
    public int PhotoShutterLeadMs => _capture?.SelectedCamera?.PhotoShutterLeadMs ?? 0;

    /// <summary>Fotoğrafçı modunda gövde düğmesi için canlı görüntüsü kapalı tutulan kamera.</summary>
    public bool IsLiveViewKeptOffForPhotographer
    {
        get
        {
            var cam = _capture?.SelectedCamera;
            if (cam == null) return false;
            // Video sessions check the camera-triggered video flag together with the camera's
            // video live-view requirement; photo sessions check the capture flag and the capture
            // requirement.
            return IsVideoSession
                ? IsCameraTriggeredVideoActive && cam.CameraTriggeredVideoNeedsLiveViewOff
                : IsCameraTriggeredCaptureActive && cam.CameraTriggeredCaptureNeedsLiveViewOff;
        }
    }

    /// <summary>
    /// Clears any camera-triggered photo still pending from before this flow started.
    /// </summary>
    public void DiscardEarlierCameraTriggeredPhotos() =>
        _capture?.DiscardPendingCameraTriggeredPhoto("capture flow starting");

    public async Task<bool> EnsureCameraPermissionForCaptureAsync()
    {
        // İzin yalnız cihazın kendi kamerası (webcam) için istenir.
        if (_permission == null || _capture?.SelectedCamera?.Id?.DeviceType?.Id != CameraTypeId.Webcam)
            return true;
        // Any exception while asking counts as permission denied.
        try { return await _permission.EnsureCameraPermissionAsync(); }
        catch { return false; }
    }

    public async Task StartCameraPreviewAsync()
    {
        // The stall watch is refreshed even without a preview service, so the stall flags follow
        // whichever camera is selected now.
        WatchStall(_capture?.SelectedCamera);
        if (_preview == null) return;
        try { await _preview.StartAsync(); }
        catch { }
    }

    /// <summary>
    /// Completes at once when there is no preview.
    /// </summary>
    public Task ApplySavedBrightnessAsync() => _preview?.ApplySavedBrightnessAsync() ?? Task.CompletedTask;

    public async Task ApplySavedTransformAsync()
    {
        var js = _js;
        if (js == null) return;
        var cam = _capture?.SelectedCamera;
        // With no camera, or no mirror setting, no mirroring is applied; the rotation comes from
        // the preview and is 0 without one.
        var mirror = cam?.PreviewMirror ?? PreviewMirrorMode.None;
        await PreviewTransformJs.ApplyAsync(js, PreviewRotationDegrees,
            mirror == PreviewMirrorMode.MirrorHorizontal, mirror == PreviewMirrorMode.MirrorVertical,
            PreviewTransformJs.CameraZoom(cam), mirror);
    }

    private void WatchStall(ICaptureDevice? cam)
    {
        // For the same camera the existing subscription is kept; otherwise it is moved, so there
        // is never more than one. Passing null, as Dispose does, only unsubscribes.
        if (ReferenceEquals(cam, _subscribedCamera)) return;
        if (_subscribedCamera != null) _subscribedCamera.PreviewStallChanged -= OnPreviewStallChanged;
        _subscribedCamera = cam;
        if (cam != null) cam.PreviewStallChanged += OnPreviewStallChanged;
    }

    private void OnPreviewStallChanged(object? sender, PreviewStallState e) => StateChanged?.Invoke();

    /// <summary>
    /// With no watched camera the preview counts as flowing, so neither the busy overlay nor the
    /// prompt shows.
    /// </summary>
    private PreviewStallState Stall => _subscribedCamera?.PreviewStall ?? PreviewStallState.Flowing;

    /// <summary>Önizleme yanıt vermediği için takıldı (meşgul katmanı).</summary>
    public bool IsPreviewStalled => Stall.ShouldShowBusyOverlay;

    /// <summary>Aynalı DSLR çekim anında önizleme durdu: "Kameraya bak" uyarısı; DslrCapturePromptEnabled kapalıysa gösterilmez.</summary>
    public bool IsCapturePromptVisible => Stall.IsStalled && Stall.Reason == PreviewStallReason.Capturing
        && (_settings.GetValue<bool?>("DslrCapturePromptEnabled") ?? true);

    /// <summary>Kameranın ekrana göre konumu (CameraPosition: Up/Down/Left/Right).</summary>
    public string CapturePromptDirectionCss => (_settings.GetValue<string>("CameraPosition") ?? "Up").ToLowerInvariant() switch
    {
        "down" => "down",
        "left" => "left",
        "right" => "right",
        _ => "up"
    };

    private void OnFirstFrame() => FirstFrameReceived?.Invoke();

    #endregion

    #region Live preview layout

    /// <summary>
    /// Preview defaults: visible, fully opaque (100 gives 1.0), position 4, which is the centre
    /// cell of the grid below, size Large, fill mode Fit.
    /// </summary>
    public bool IsLivePreviewVisible => _settings.GetValue<bool?>("CapturePvEnabled") ?? true;
    public double LivePreviewOpacity => (_settings.GetValue<int?>("CaptureLivePreviewOpacity") ?? 100) / 100.0;
    public int PvPos => _settings.GetValue<int?>("CapturePvPos") ?? 4;
    private string PvSize => _settings.GetValue<string>("CapturePvSize") ?? "Large";
    private string PvFillMode => _settings.GetValue<string>("CapturePvFillMode") ?? "Fit";
    private bool PvFullscreen => PvFillMode == "Fullscreen";

    /// <summary>Şablon çerçevesinde canlı yuvanın sığdırma biçimi, yoksa ayar; tam ekran kaplar.</summary>
    public string EffectivePvFillMode
    {
        get
        {
            // In template frame mode the live slot's object-fit decides: "contain" in any letter
            // case gives Fit, while any other value, or no live layer, gives Cover.
            if (IsTemplateFramePreview)
                return string.Equals(LiveLayer?.ObjectFit, "contain", StringComparison.OrdinalIgnoreCase) ? "Fit" : "Cover";
            // Fullscreen maps to Cover. Otherwise the raw setting is used, and PvFit then treats
            // every value except "Fit" as cover.
            return PvFullscreen ? "Cover" : PvFillMode;
        }
    }

    public bool PvFit => EffectivePvFillMode == "Fit";
    public string EffectivePreviewObjectFit => PvFit ? "contain" : "cover";

    /// <summary>Önizleme katmanı: tam ekran ya da 3×3 ızgarada PvPos hücresine hizalı.</summary>
    public string GetCameraOuterStyle()
    {
        // A negative position also takes the whole screen.
        if (PvFullscreen || PvPos < 0)
            return "position: fixed; inset: 0; z-index: 1; display: flex;";
        // Example: PvPos 7 gives row 2 and column 1, so the preview sits bottom-centre
        // (align-items flex-end, justify-content center).
        var row = PvPos / 3;
        var col = PvPos % 3;
        var align = row switch { 0 => "flex-start", 2 => "flex-end", _ => "center" };
        var justify = col switch { 0 => "flex-start", 2 => "flex-end", _ => "center" };
        return $"position: fixed; inset: 0; z-index: 1; display: flex; align-items: {align}; justify-content: {justify}; padding: 3.5% 2.5%; box-sizing: border-box;";
    }

    /// <summary>Önizleme kabının boyutu (CapturePvSize); yuva ızgara öğesi olarak kabı doldurur.</summary>
    public string GetCameraShellStyle()
    {
        // Large and any unknown size fill the cell at 100%; fullscreen always does.
        var size = PvFullscreen ? "100%" : PvSize switch { "Small" => "40%", "Medium" => "66%", _ => "100%" };
        return $"position: relative; width: {size}; height: {size}; display: grid; grid-template: 100% / 100%;";
    }

    #endregion

    #region Template frame preview

    /// <summary>
    /// Needs both the setting and a built canvas; a null canvas keeps this off even when the
    /// setting is on.
    /// </summary>
    public bool IsTemplateFramePreview =>
        _templateCanvas != null && (_settings.GetValue<bool?>("CaptureTemplateFramePreview") ?? false);

    public IReadOnlyList<TemplateLayer> RuntimeTemplateLayers => _templateCanvas?.Layers ?? Array.Empty<TemplateLayer>();
    public TemplateType RuntimeTemplateType => _templateCanvas?.TemplateType ?? default;
    public int TemplateCanvasWidth => _templateCanvas?.CanvasWidth ?? 0;
    public int TemplateCanvasHeight => _templateCanvas?.CanvasHeight ?? 0;
    public string TemplateBackgroundCss => _templateCanvas?.BackgroundCss ?? "transparent";

    /// <summary>
    /// Built for the session's selected template only while the setting is on; otherwise the canvas
    /// is dropped.
    /// </summary>
    private void LoadTemplateCanvas()
    {
        _templateCanvas = _settings.GetValue<bool?>("CaptureTemplateFramePreview") == true
            ? _templateBuilder?.Build(_session.SelectedTemplateLocalId)
            : null;
    }

    /// <summary>Sıradaki çekimin yuvası: poz numarası bekleyen yuvanın sırası (1'den) olan katman.</summary>
    public bool IsLiveSlot(TemplateLayer layer)
    {
        var index = _session.CurrentCaptureIndex;
        // PoseIndex counts from 1 and the capture index from 0, so index 0 matches pose 1; a
        // negative index matches no layer.
        return index >= 0 && layer.PoseIndex == index + 1;
    }

    public bool IsFilledSlot(TemplateLayer layer) => SlotMediaLocalId(layer) > 0;

    public string GetCaptureSlotSrc(TemplateLayer layer)
    {
        var localId = SlotMediaLocalId(layer);
        if (localId <= 0) return string.Empty;
        // Video slots show the full-size cover image, photo slots the full-size photo.
        return IsVideoSession ? GetVideoCoverSrc(localId) : GetFullSizeSrc(localId);
    }

    private int SlotMediaLocalId(TemplateLayer layer)
    {
        if (layer.PoseIndex <= 0) return 0;
        var thumbs = CapturedThumbnails;
        // Example: PoseIndex 2 with three thumbnails reads thumbs[1].LocalId, while PoseIndex 4
        // with three thumbnails returns 0, which marks the slot as empty.
        return layer.PoseIndex <= thumbs.Count ? thumbs[layer.PoseIndex - 1].LocalId : 0;
    }

    /// <summary>
    /// The first layer whose pose is the current slot; null when there is none or no canvas.
    /// </summary>
    private TemplateLayer? LiveLayer => RuntimeTemplateLayers.FirstOrDefault(IsLiveSlot);

    /// <summary>Canlı yuvanın şablon tuvalindeki konumu (yüzde); yuva yoksa gizli.</summary>
    public string LiveSlotStyle
    {
        get
        {
            var layer = LiveLayer;
            if (layer == null || TemplateCanvasWidth <= 0 || TemplateCanvasHeight <= 0) return "display: none;";
            // Example: X 270 on a canvas 1080 wide gives "25%"; the invariant culture keeps '.' as
            // the decimal mark whatever the device locale.
            string Pct(double v, int total) => (v * 100.0 / total).ToString("0.####", CultureInfo.InvariantCulture) + "%";
            var style = $"left: {Pct(layer.X, TemplateCanvasWidth)}; top: {Pct(layer.Y, TemplateCanvasHeight)}; width: {Pct(layer.Width, TemplateCanvasWidth)}; height: {Pct(layer.Height, TemplateCanvasHeight)};";
            // Rotation and border radius are added only when they are set.
            if (layer.Rotation != 0) style += $" transform: rotate({layer.Rotation.ToString(CultureInfo.InvariantCulture)}deg);";
            if (layer.BorderRadius > 0) style += $" border-radius: {layer.BorderRadius.ToString(CultureInfo.InvariantCulture)}px;";
            return style;
        }
    }

    #endregion

    #region Countdown, thumbnails, media sources

    public int CountdownPos => _settings.GetValue<int?>("CaptureCountdownPos") ?? 4;

    /// <summary>
    /// Large and any unknown size give the largest value.
    /// </summary>
    public string CountdownSizePx => (_settings.GetValue<string>("CaptureCountdownSize") ?? "Large") switch
    {
        "Small" => "7.2vw",
        "Medium" => "9.2vw",
        _ => "11.3vw"
    };

    /// <summary>Geri sayım başladı: gözlemcilere (robot) bildirilir, kamera sıfırdaki çekime hazırlanır.</summary>
    public void MainCountdown_CountDownStarted(object sender, double seconds, CancellationToken ct)
    {
        // Observers are told synchronously; the camera preparation then runs in the background, so
        // the countdown is not held up by it.
        foreach (var observer in _countdownObservers) observer.OnCaptureCountdownStarted(seconds);
        var cam = _capture?.SelectedCamera;
        if (cam == null) return;
        // A negative countdown is clamped to zero before it is handed to the camera.
        var until = TimeSpan.FromSeconds(Math.Max(0, seconds));
        // Fire-and-forget: the task is started with ct, and errors from notifying or preparing the
        // camera do not reach the caller.
        _ = Task.Run(async () =>
        {
            try
            {
                await cam.NotifyCaptureCountdownStartedAsync(until, ct);
                // Video sessions prepare for recording and all others for a photo, both with the
                // same time until zero.
                if (IsVideoSession) await cam.PrepareForVideoCaptureAsync(until, ct);
                else await cam.PrepareForPhotoCaptureAsync(until, ct);
            }
            catch { }
        }, ct);
    }

    /// <summary>
    /// Negative remaining milliseconds are clamped to zero; nothing happens without a selected
    /// camera.
    /// </summary>
    public void MainCountdown_SecondsLeft(int remainingMs) =>
        _capture?.SelectedCamera?.UpdatePhotoCountdownRemaining(TimeSpan.FromMilliseconds(Math.Max(0, remainingMs)));

    /// <summary>
    /// Defaults: the thumbnail strip is shown, at position 8, with size Medium.
    /// </summary>
    public bool ShowCapturePreviewStrip => _settings.GetValue<bool?>("Thumbnails") ?? true;
    public int ThumbPos => _settings.GetValue<int?>("CaptureThumbPos") ?? 8;
    public string ThumbSize => _settings.GetValue<string>("CaptureThumbSize") ?? "Medium";

    /// <summary>
    /// An id of zero or less gives an empty source; video sessions show the cover, photo sessions
    /// the small image.
    /// </summary>
    public string GetThumbnailSrc(int localId) =>
        localId <= 0 ? string.Empty
        : (IsVideoSession ? _mediaServer?.GetVideoCoverSrc(localId) : _mediaServer?.GetMediaSrcSmall(localId)) ?? string.Empty;

    public string GetFullSizeSrc(int localId) => localId <= 0 ? string.Empty : _mediaServer?.GetMediaSrcFullSize(localId) ?? string.Empty;
    public string GetVideoCoverSrc(int localId) => localId <= 0 ? string.Empty : _mediaServer?.GetVideoCoverSrcFullSize(localId) ?? string.Empty;
    public string GetVideoStreamSrc(int localId) => localId <= 0 ? string.Empty : _mediaServer?.GetVideoStreamUrl(localId) ?? string.Empty;

    #endregion

    #region Animations (BeforeCapture / SayCheeseVideo / AfterCapture)

    /// <summary>
    /// Read from settings on every access, so toggle changes apply without a reload.
    /// </summary>
    public FileSettingEntry? BeforeCapture => _settings.GetValue<FileSettingEntry>("BeforeCapture");
    public FileSettingEntry? AfterCapture => _settings.GetValue<FileSettingEntry>("AfterCapture");
    public FileSettingEntry? SayCheeseVideo => _settings.GetValue<FileSettingEntry>("SayCheeseVideo");

    public bool IsBeforeCaptureVisible => IsAnimOn(BeforeCapture);
    public bool IsAfterCaptureVisible => IsAnimOn(AfterCapture);
    public bool IsSayCheeseVideoVisible => IsAnimOn(SayCheeseVideo);

    /// <summary>
    /// On only when toggled and pointing at a positive LocalId; a null entry is off.
    /// </summary>
    private static bool IsAnimOn(FileSettingEntry? entry) => entry is { IsToggled: true, LocalId: > 0 };

    /// <summary>
    /// Only the entry's type is checked; the file itself may still be missing.
    /// </summary>
    public static bool IsAnimVideoFile(FileSettingEntry? entry) => entry?.Type == FileType.Video;

    /// <summary>Animasyonu medya sunucusuna kaydeder; kapalıysa ya da dosya yoksa boş.</summary>
    public string GetAnimVideoSrc(FileSettingEntry? entry, string key) =>
        RegisterFile(entry, key + "_rt", requireToggle: true, out _) ?? string.Empty;

    /// <summary>Süre bilinmiyor: 0 (sayfa bitişi oynatıcıdan izler).</summary>
    public double GetAnimVideoDurationSeconds(FileSettingEntry? entry) => 0;

    #endregion

    #region Events

    private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        // Either background key reloads the background. Every setting change, related or not,
        // raises StateChanged, so the computed properties are read again.
        if (e.Key == "CaptureScreenExtraBackground" || e.Key == "UIDefaultBackground") LoadBackgroundMedia();
        if (e.Key == "UIDefaultLogo") LoadLogoMedia();
        if (e.Key == "CaptureTemplateFramePreview") LoadTemplateCanvas();
        StateChanged?.Invoke();
    }

    private void OnCaptureRetryRequested(object? sender, GalriVio.Client.SessionManagementLibrary.Data.Models.Entities.SessionResultEntity e) =>
        CaptureRetryRequested?.Invoke();

    private void OnSessionCompleted(object? sender, GalriVio.Client.SessionManagementLibrary.Data.Models.Entities.SessionResultEntity e) =>
        SessionCleared?.Invoke();

    public void Dispose()
    {
        _settings.AnyValueChanged -= OnAnySettingChanged;
        _session.CaptureRetryRequested -= OnCaptureRetryRequested;
        _session.SessionCompleted -= OnSessionCompleted;
        if (_preview != null)
        {
            _preview.FirstFrameReceived -= OnFirstFrame;
            _preview.ReleaseSubscription();
        }
        // WatchStall(null) drops the stall subscription. The recording and completion watches are
        // detached too, and the continue handler is cleared so the view model no longer holds on
        // to the page's delegate.
        WatchStall(null);
        UnwatchRecording();
        UnwatchCompletion();
        _playContinueVideo = null;
    }

    #endregion
}
