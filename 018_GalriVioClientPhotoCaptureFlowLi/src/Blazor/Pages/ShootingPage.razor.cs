/*
 * Runs the capture screen of a Blazor page: it plays optional before-capture and say-cheese
 * animations, counts down on a ring, shows a flash, asks the view model to capture, then shows a
 * processing overlay and a review screen with optional auto-confirm. Private flags hold all UI
 * state, and the markup reads them; background tasks and view-model or camera events change those
 * flags and then marshal StateHasChanged through InvokeAsync. OnInitialized subscribes to
 * view-model events and registers a remote-control screen. OnAfterRenderAsync starts the preview
 * and the capture flow, and CaptureCompleted leads to HandleCaptureCompletedAsync, which opens
 * review. Continuing calls back into OnPlayContinueVideoAsync, which can restart the flow for
 * multi-slot sessions. DisposeAsync sets _disposed, which the async paths check before touching UI
 * state.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.RemoteControlLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Globalization;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;

public partial class ShootingPage : ComponentBase, IAsyncDisposable
{
    #region Fields & Properties

    /// <summary>
    /// Evaluated once, when the type is first used; true only for the phone idiom, so tablets and
    /// desktops read false.
    /// </summary>
    private static readonly bool _isMobile = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;


    private bool _disposed;
    /// <summary>
    /// Token source for the current capture flow. StartCaptureFlowAsync cancels the previous one
    /// before creating a new one, so a second start stops a flow still running.
    /// OnPlayContinueVideoAsync also borrows its token for the after-capture animation.
    /// </summary>
    private CancellationTokenSource? _countdownCts;
    /// <summary>
    /// Cancels the pending review auto-continue timer; StartAutoConfirmCountdown replaces it and
    /// StopAutoConfirmCountdown clears it.
    /// </summary>
    private CancellationTokenSource? _autoConfirmCts;
    /// <summary>
    /// Seconds of the running auto-confirm timer; 0 means no timer is active.
    /// </summary>
    private int _autoConfirmSeconds;
    /// <summary>
    /// Incremented on each auto-confirm start, so every timer run gets a distinct value.
    /// </summary>
    private int _autoConfirmAnimKey;
    /// <summary>
    /// Starts true. It is cleared by the first camera frame, by the photographer live-view-off
    /// cases, or by the 8-second fallback in OnAfterRenderAsync, whichever comes first.
    /// </summary>
    private bool _cameraLoading = true;

    // Countdown state
    private bool _showCountdown;
    /// <summary>
    /// Number shown in the countdown; set to the total first, then to each remaining second.
    /// </summary>
    private int _countdownNumber;
    /// <summary>
    /// True for the first 400 ms of each countdown second and false for the rest.
    /// </summary>
    private bool _countdownPop;
    /// <summary>
    /// True for one short frame while the ring is placed back at its start value.
    /// </summary>
    private bool _countdownResetting;
    /// <summary>
    /// Ring offset: 515.22 at the start, scaled each second by (i-1)/total until it reaches 0 on
    /// the last second.
    /// </summary>
    private double _countdownDashOffset = 515.22;

    // Animation video (before/after_capture ve say_cheese)
    private string? _animVideoSrc;
    /// <summary>
    /// Decides whether the anim source is rendered as a video or as a still image.
    /// </summary>
    private bool _animIsVideo;

    // Say cheese overlay (SayCheeseVideo yoksa zamanlı metin)
    private bool _showSayCheese;

    // Fotoğrafçı modu: tetik 3. tarafta — geri sayım yerine "Fotoğrafçıyı bekliyoruz" bandı.
    private bool _showPhotographerWait;
    /// <summary>
    /// Band text from ResolvePhotographerWaitText; null hides the text.
    /// </summary>
    private string? _photographerWaitText;
    /// <summary>
    /// True when the camera needs live view off for body-triggered capture; PhotographerPreviewOff
    /// combines it with _showPhotographerWait.
    /// </summary>
    private bool _photographerWaitNoPreview;
    /// <summary>
    /// True only for a video session whose recording is started by the camera body; it also
    /// switches the recording clock to count down.
    /// </summary>
    private bool _photographerVideo;
    /// <summary>
    /// Set by the camera's RecordingStarted event during photographer video and reset when that
    /// flow ends.
    /// </summary>
    private bool _photographerRecording;

    // 2026-12-20: Fotoğrafçı modu videosu — gövde kadranı video konumunda değilse bant buna göre değişiyor
    private bool _photographerDialNotMovie;

    // 2026-12-20: Fotoğrafçı modu — gövde kadranı video konumundaysa → "Kamerayı fotoğrafa çevirin"
    private bool _photographerPhotoDialInMovie;

    // Flash effect
    private bool _showFlash;
    /// <summary>
    /// Flash border size in vmin as an invariant-culture string; recomputed from settings before
    /// each photo capture.
    /// </summary>
    private string _flashSizeVmin = "15";
    /// <summary>
    /// Flash colour; replaced from the FlashEffectColor setting before each capture, falling back
    /// to white when unset.
    /// </summary>
    private string _flashColor = "#FFFFFF";

    // Processing state
    private bool _showProcessing;
    /// <summary>
    /// mm:ss text of the recording clock, reset to "00:00" whenever the clock stops.
    /// </summary>
    private string _recordingTimeText = "00:00";
    /// <summary>
    /// Shared by the processing overlay and the remote panel title; it switches between the photo,
    /// video and guest waiting texts.
    /// </summary>
    private string _processingMessage = string.Empty;
    /// <summary>
    /// Edge detector for ShowRecordingWidget, so the clock starts and stops only on transitions,
    /// not on every state change.
    /// </summary>
    private bool _wasRecordingVisible;
    /// <summary>
    /// Cancels the recording clock loop; owned by StartRecordingClock and StopRecordingClock.
    /// </summary>
    private CancellationTokenSource? _recordingClockCts;
    /// <summary>
    /// Whole seconds counted by the recording clock since it started.
    /// </summary>
    private int _recordingSeconds;
    /// <summary>
    /// Photo sessions wait up to this long before review opens if the image has not reported as
    /// loaded.
    /// </summary>
    private const int DefaultProcessingDurationMs = 2500;
    /// <summary>
    /// Video sessions use this longer wait before review opens.
    /// </summary>
    private const int EffectProcessingDurationMs = 4000;

    // Review state
    private bool _showReview;
    /// <summary>
    /// Full-size image or video cover shown on review; it is also copied into the preview area
    /// while the review screen is pending.
    /// </summary>
    private string? _reviewImageSrc;
    /// <summary>
    /// Stream source of the review video; set only for video sessions with a result media id.
    /// </summary>
    private string? _reviewVideoSrc;
    /// <summary>
    /// While set, the preview area shows this still image instead of the live camera; cleared when
    /// a new flow starts or review opens.
    /// </summary>
    private string? _livePreviewImageSrc;
    /// <summary>
    /// Local id of the newest thumbnail, kept for 700 ms and then reset to 0.
    /// </summary>
    private int _animatedThumbLocalId;

    // Onay ekranında görsel yüklenene kadar önizleme alanı boş kalıyordu —
    // bunun yerine son çekilen kare gösterilir, yüklenince onay ekranı açılır.
    private TaskCompletionSource<bool>? _lastCaptureImageSettled;

    /// <summary>
    /// True when OnInitialized already put the before-capture animation on screen, so the flow only
    /// waits for it to end instead of playing it again.
    /// </summary>
    private bool _beforeCaptureHandled;
    /// <summary>
    /// Guards against starting the capture flow twice during the first render.
    /// </summary>
    private bool _captureFlowArmed;

    /// <summary>
    /// Returns false while the video element is not yet in the DOM, so callers retry. It first
    /// plays with sound and, if the play promise rejects, retries muted.
    /// </summary>
    private const string AnimVideoPlayJs =
        "(function(){var v=document.getElementById('animVideoPlayer');if(!v)return false;v.playsInline=true;v.muted=false;v.volume=1;var p=v.play();" +
        "if(p&&p.catch)p.catch(function(){v.muted=true;var q=v.play();if(q&&q.catch)q.catch(function(){});});return true;})()";

    #endregion

    #region Initialization & Render

    /// <summary>
    /// Order matters here: the JS runtime and event handlers are attached, and the remote screen is
    /// registered and made active, before the first render and before OnAfterRenderAsync starts the
    /// camera and the flow.
    /// </summary>
    protected override void OnInitialized()
    {
        // Sets the photo processing text at start; the flow and completion handler switch it to
        // video text where needed.
        _processingMessage = GetProcessingText("ProcessingPhotoText", "ProcessingPhoto");
        ViewModel.SetJSRuntime(JS);
        ViewModel.StateChanged += OnStateChanged;
        // Remote screen keyed "shooting": BuildRemoteState reports what the panel may do and
        // ExecuteRemoteAsync carries out its actions; the two trailing keys are passed as they
        // stand.
        _remoteScreen = new DelegateRemoteScreen("shooting", BuildRemoteState, ExecuteRemoteAsync,
            "CaptureScreenExtraBackground", "CaptureBgOpacity");
        // DisposeAsync unregisters this screen.
        Remote.Registry.Register(_remoteScreen);
        Remote.Registry.SetActiveScreen(_remoteScreen.ScreenKey);

        ViewModel.CaptureCompleted += OnCaptureCompleted;
        ViewModel.FirstFrameReceived += OnFirstFrameReceived;
        ViewModel.CaptureRetryRequested += OnCaptureRetryRequested;
        ViewModel.SessionCleared += OnSessionCleared;
        ViewModel.SetPlayContinueVideoHandler(OnPlayContinueVideoAsync);

        // Clears any leftover view-model UI state before the first render reads it.
        ViewModel.ResetUIState();

        // Before-capture animasyonu ilk render'da hemen gösterilir; kamera açılışını beklemez.
        if (!ViewModel.IsVideoSession && ViewModel.IsBeforeCaptureVisible)
        {
            // Only for photo sessions; an empty source leaves _beforeCaptureHandled false, so
            // StartCaptureFlowAsync plays the animation itself later.
            var beforeSrc = ViewModel.GetAnimVideoSrc(ViewModel.BeforeCapture, "before_capture");
            if (!string.IsNullOrEmpty(beforeSrc))
            {
                _animVideoSrc = beforeSrc;
                _animIsVideo = ShootingPageBlazorViewModel.IsAnimVideoFile(ViewModel.BeforeCapture);
                _beforeCaptureHandled = true;
            }
        }
    }

    /// <summary>
    /// On the first render it starts the capture flow (right away if the before-capture animation
    /// is already showing, otherwise 800 ms after the preview is up), starts the preview, and hooks
    /// up the JS poller. Later renders only refresh the remote panel.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Every render pushes the current state to the remote panel.
        _remoteScreen?.Refresh();
        if (firstRender)
        {
            // Before-capture animasyonu oynuyorsa çekim akışı kamera açılışıyla PARALEL başlatılır.
            if (_beforeCaptureHandled)
            {
                try
                {
                    // The video element may not be in the DOM yet; up to 8 tries 20 ms apart give
                    // it about 160 ms. JS errors are swallowed, so the flow still starts.
                    for (var i = 0; i < 8; i++)
                    {
                        if (await JS.InvokeAsync<bool>("eval", AnimVideoPlayJs)) break;
                        await Task.Delay(20);
                    }
                }
                catch { }
                // Armed before launch so the block further down does not start a second flow.
                _captureFlowArmed = true;
                // Runs alongside camera start-up; StartCaptureFlowAsync then waits for this
                // animation to finish.
                _ = SafeStartCaptureFlowAsync();
            }

            // Awaited first so the view-model flags used below (canvas mode, MJPEG URL,
            // live-view-off) reflect the opened camera.
            await ViewModel.StartCameraPreviewAsync();
            KeepPreviewLoadingOffForPhotographer();

            // The JS poller draws into the canvas or the img element, depending on the preview
            // mode.
            var mimeEl = ViewModel.UseCanvasPreview ? "camera-preview-canvas" : "camera-preview-img";

            // MJPEG stream — WebView direkt abone olur, rAF blok etmez
            if (!_disposed)
            {
                // With an MJPEG URL the poller subscribes to the stream; otherwise it is only
                // initialised on the target element.
                if (ViewModel.UseMjpegStream && !string.IsNullOrEmpty(ViewModel.MjpegStreamUrl))
                    await JS.InvokeVoidAsync("CameraPoller.start", ViewModel.MjpegStreamUrl, mimeEl, ViewModel.UseCanvasPreview);
                else
                    await JS.InvokeVoidAsync("CameraPoller.init", mimeEl, ViewModel.UseCanvasPreview);

                // Saved transform and brightness are applied only after the poller is set up, so
                // they act on the live element.
                await ViewModel.ApplySavedTransformAsync();
                await ViewModel.ApplySavedBrightnessAsync();
            }

            // Default path when no before-capture animation is on screen: the flow starts 800 ms
            // after the preview, and is skipped if the page was disposed meanwhile.
            if (!_disposed && !_captureFlowArmed)
            {
                await Task.Delay(800);
                if (_disposed) return;
                _captureFlowArmed = true;
                _ = SafeStartCaptureFlowAsync();
            }

            // Fallback: 8sn sonra loading overlay'i kapat (frame hiç gelmese bile sayfa açılır)
            _ = Task.Run(async () =>
            {
                // If no frame arrives within 8 seconds, the loading overlay is removed anyway so
                // the page stays usable.
                await Task.Delay(8000);
                if (_cameraLoading && !_disposed)
                {
                    _cameraLoading = false;
                    await InvokeAsync(StateHasChanged);
                }
            });
        }
    }

    /// <summary>
    /// Fires on the view model's first frame; the early return makes repeated calls no-ops.
    /// </summary>
    private void OnFirstFrameReceived()
    {
        if (!_cameraLoading) return;
        _cameraLoading = false;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// When the camera keeps live view off for photographer capture no frame will come, so the
    /// loading overlay is dropped at once.
    /// </summary>
    private void KeepPreviewLoadingOffForPhotographer()
    {
        if (!_cameraLoading || _disposed || !ViewModel.IsLiveViewKeptOffForPhotographer) return;
        _cameraLoading = false;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Completes the review wait in HandleCaptureCompletedAsync. TrySetResult makes repeated or
    /// late calls harmless, and a null field means nothing is waiting.
    /// </summary>
    private void OnLastCaptureImageSettled()
    {
        _lastCaptureImageSettled?.TrySetResult(true);
    }
    #endregion

    #region Animation Video

    /// <summary>Review'daki video önizlemesinin sesini ayara göre açar/kapatır; sesli oynatma engellenirse sessiz oynatır.</summary>
    private static string ReviewVideoSoundJs(bool muted) =>
        "(function(){var v=document.getElementById('reviewVideoPlayer');if(!v)return false;v.playsInline=true;v.muted=" +
        (muted ? "true" : "false") + ";v.volume=1;var p=v.play();" +
        "if(p&&p.catch)p.catch(function(){v.muted=true;var q=v.play();if(q&&q.catch)q.catch(function(){});});return true;})()";

    /// <summary>
    /// Animasyonu tam ekran gösterir: video ise oynatmayı başlatıp bitmesini bekler, görsel ise 2 sn gösterir.
    /// </summary>
    private async Task PlayAnimVideoAsync(string src, bool isVideo, CancellationToken ct, double knownDurationSec = 0)
    {
        // An empty source returns at once without showing anything, so callers need no check of
        // their own.
        if (string.IsNullOrEmpty(src)) return;

        _animVideoSrc = src;
        _animIsVideo = isVideo;
        await InvokeAsync(StateHasChanged);

        if (isVideo)
        {
            try
            {
                for (var i = 0; i < 8; i++)
                {
                    // Same 8×20 ms retry as on first render, but the delay honours the token, and
                    // a cancelled delay ends the retries through the catch.
                    if (await JS.InvokeAsync<bool>("eval", AnimVideoPlayJs))
                        break;
                    await Task.Delay(20, ct);
                }
            }
            catch { }
            // For videos, the on-screen time is set by playback ending or by the deadline, not by
            // a fixed delay.
            await WaitAnimVideoEndedAsync(ct, knownDurationSec);
        }
        else
        {
            // A still image stays for 2 seconds; a cancelled token throws here and skips the
            // cleanup below, leaving the caller to clear the source.
            await Task.Delay(2000, ct);
        }

        // Hides the animation, then waits 80 ms so the removal renders before the next step;
        // cancellation of that short wait is ignored.
        _animVideoSrc = null;
        await InvokeAsync(StateHasChanged);
        try { await Task.Delay(80, ct); } catch { }
    }

    /// <summary>
    /// Animasyon videosunun bitmesini bekler. Bitmiş sayılması için geçerli bir süre ve oynatmanın gerçekten
    /// başlamış olması (<c>currentTime &gt; 0</c>) gerekir. Bekleme üst sınırı en az 30 sn'dir.
    /// </summary>
    private async Task WaitAnimVideoEndedAsync(CancellationToken ct, double knownDurationSec = 0)
    {
        // The deadline is the known duration plus 5 s, with a floor of 30 s. For 40 s it is 45000
        // ms; for 10 s it is 15000, raised to 30000; with no duration it is 30000.
        var localDeadlineTicks = knownDurationSec > 0 ? (long)(knownDurationSec * 1000) + 5000 : 30000;
        var deadline = Environment.TickCount64 + Math.Max(30000, localDeadlineTicks);
        while (!ct.IsCancellationRequested && Environment.TickCount64 < deadline)
        {
            try
            {
                // Playback counts as finished only when data is loaded, the duration is valid,
                // playback has actually moved past 0, and the video has ended or is within 0.1 s
                // of the end.
                var done = await JS.InvokeAsync<bool>("eval",
                    "(function(){var v=document.getElementById('animVideoPlayer');if(!v)return false;" +
                    "if(v.readyState<2)return false;" +
                    "if(!v.duration||isNaN(v.duration))return false;" +
                    "if(v.currentTime<=0)return false;return v.ended||v.currentTime>=v.duration-0.1;})()");
                if (done) break;
            }
            catch
            {
                // Any JS failure ends the wait instead of polling until the deadline.
                break;
            }
            try { await Task.Delay(100, ct); }
            catch { break; }
        }
    }
    #endregion

    /// <summary>Fire-and-forget çağrılır — iptal sessizce yutulur.</summary>
    private async Task SafeStartCaptureFlowAsync()
    {
        // Fire-and-forget entry. Cancellation is swallowed here; other exceptions are left to the
        // returned task.
        if (_disposed) return;
        try
        {
            await StartCaptureFlowAsync();
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Polls every 150 ms, for at most PhotographerCameraWaitMaxMs, until the camera is available,
    /// showing the loading overlay meanwhile. Cancellation throws out of the delay to the caller,
    /// but the finally still restores the overlay.
    /// </summary>
    private async Task WaitForCameraBeforePhotographerDecisionAsync(CancellationToken ct)
    {
        // Fotoğrafçı ayarı açık olsa bile kamera gerçekten bağlıysa karar kamera geldikten sonra verilir.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} fotoğrafçı modu: kamera yok, karar kamera gelince verilecek (geri sayım gösterilmiyor)");
        // Records whether the overlay was off; only then does this method turn it on, and later
        // off again, so an overlay that was already showing is left alone.
        var showedLoading = !_cameraLoading;
        if (showedLoading)
        {
            _cameraLoading = true;
            await InvokeAsync(StateHasChanged);
        }
        try
        {
            // Ends on the camera arriving or after 15 s, whichever comes first; the caller then
            // decides again based on camera availability.
            while (ViewModel.IsCameraUnavailable && sw.ElapsedMilliseconds < PhotographerCameraWaitMaxMs)
                await Task.Delay(150, ct);
        }
        finally
        {
            if (showedLoading && !_disposed)
            {
                _cameraLoading = false;
                _ = InvokeAsync(StateHasChanged);
            }
        }
        // Logs whether the camera arrived and how long the wait took.
        System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} fotoğrafçı modu: kamera {(ViewModel.IsCameraUnavailable ? "GELMEDİ" : "geldi")} ({sw.ElapsedMilliseconds} ms)");
    }

    /// <summary>
    /// Upper bound for WaitForCameraBeforePhotographerDecisionAsync: at 150 ms per poll, about 100
    /// checks.
    /// </summary>
    private const int PhotographerCameraWaitMaxMs = 15000;

    #region Capture Flow

    /// <summary>
    /// Runs one capture. Guest remote capture waits for guest media and returns. Otherwise:
    /// permission check, an optional wait for the photographer camera, before-capture and
    /// say-cheese animations, the countdown (all interruptible by a body shot), then the flash or
    /// photographer band, and finally ViewModel.CaptureAsync. Video sessions branch to direct
    /// capture or photographer video.
    /// </summary>
    private async Task StartCaptureFlowAsync()
    {
        // Cancelling the previous source stops any flow still running before this one takes over
        // the shared UI flags.
        _countdownCts?.Cancel();
        _countdownCts = new CancellationTokenSource();
        var ct = _countdownCts.Token;

        var isVideoMode = ViewModel.IsVideoSession;
        var isDesktopEditing = ViewModel.IsDesktopEditingActive;
        // Camera-triggered mode is read per session type, and read again later in case the camera
        // appears or returns during the flow.
        var isCameraTriggered = isVideoMode ? ViewModel.IsCameraTriggeredVideoActive : ViewModel.IsCameraTriggeredCaptureActive;
        _photographerVideo = isVideoMode && isCameraTriggered;
        // 2026-12-20: Daha önce gelen bir fotoğrafçı karesi kalmışsa atılır
        if (isCameraTriggered && !isVideoMode) ViewModel.DiscardEarlierCameraTriggeredPhotos();

        // Drops a still frame left from the previous capture so the live preview shows again.
        _livePreviewImageSrc = null;
        ViewModel.ShowCancelButton = true;

        // Misafir uzaktan çekim: medya misafir cihazından gelene kadar beklenir.
        if (ViewModel.IsGuestRemoteCapture)
        {
            // Guest media is polled every 500 ms until the view model accepts it; a cancelled
            // delay throws and ends the flow through SafeStartCaptureFlowAsync.
            _processingMessage = RemoteControlLibrary.UI.MAUI.Services.RemoteControlGuestTexts
                .WaitingForMedia(ServiceHelper.GetService<ISettingsService>(), isVideoMode);
            _showProcessing = true;
            await InvokeAsync(StateHasChanged);

            while (!ct.IsCancellationRequested)
            {
                if (await ViewModel.CaptureFromGuestMediaAsync(ct)) break;
                await Task.Delay(500, ct);
            }
            return;
        }

        // İzin yoksa deklanşöre girmeden çık.
        if (!await ViewModel.EnsureCameraPermissionForCaptureAsync())
            return;
        // Catches a cancel that happened while the permission prompt was open.
        if (ct.IsCancellationRequested)
            return;

        // Runs only after the permission check succeeds and cancellation is checked, so a denied
        // permission never reaches this notification.
        ViewModel.NotifyCaptureFlowStarting();

        // Waits only when photographer mode is on but no camera is connected yet; with desktop
        // editing or an active camera trigger, the decision is already fixed.
        if (!isCameraTriggered && !isDesktopEditing && ViewModel.IsPhotographerModeEnabled && ViewModel.IsCameraUnavailable)
        {
            await WaitForCameraBeforePhotographerDecisionAsync(ct);
            if (ct.IsCancellationRequested)
                return;

            // Karar kamera geldikten sonra yeniden alınır
            isCameraTriggered = isVideoMode ? ViewModel.IsCameraTriggeredVideoActive : ViewModel.IsCameraTriggeredCaptureActive;
            // Recomputed because the camera may have arrived and turned camera-triggered mode on.
            _photographerVideo = isVideoMode && isCameraTriggered;
            if (isCameraTriggered && !isVideoMode) ViewModel.DiscardEarlierCameraTriggeredPhotos();
        }

        // Hibrit fotoğrafçı modu: geri sayım sürerken gövde düğmesiyle çekilen kare gelirse geri sayım kesilir
        // ve o kare kullanılır.
        CameraTriggeredPhoto? bodyShot = null;
        // Linked to ct: a body shot cancels only this source and stops animations and countdown
        // without cancelling the whole flow. A real cancel of ct still cancels pre too.
        var preCaptureCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var pre = preCaptureCts.Token;
        var hybridCaptureService = ServiceHelper.GetService<ICaptureService>();
        // Body shots are watched only for photos without camera-trigger or desktop editing, and
        // only when the capture service reports support.
        var watchForBodyShot = !isVideoMode && !isCameraTriggered && !isDesktopEditing && hybridCaptureService?.SupportsCameraTriggeredCapture == true;
        var hybridFlowStartedAt = DateTimeOffset.Now;
        EventHandler<CameraTriggeredPhoto>? bodyShotHandler = null;
        if (watchForBodyShot)
        {
            bodyShotHandler = (_, photo) =>
            {
                // Ignores frames received before this flow started and any frame after the first,
                // so at most one photo is taken over.
                if (photo.ReceivedAt < hybridFlowStartedAt || bodyShot is not null) return;
                bodyShot = photo;
                System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} gövde düğmesi: geri sayım kesiliyor ({Path.GetFileName(photo.FilePath)})");
                // Cancelling pre throws OperationCanceledException in whichever delay or animation
                // wait is running.
                preCaptureCts.Cancel();
            };
            hybridCaptureService!.CameraTriggeredPhotoReceived += bodyShotHandler;
        }

        // Deklanşör gecikmesi telafisi: kare sıfırdan bu kadar önce istenir.
        var shutterLeadMs = 0;

        // Everything that can be cut short by a body shot runs inside this try, so the filtered
        // catch below can resume with the photo.
        try
        {
            // Before Capture animasyonu
            if (!isVideoMode && ViewModel.IsBeforeCaptureVisible)
            {
                // The first render already started this animation, so it is only waited on, using
                // its known duration; the flag is then reset so later flows play it normally.
                if (_beforeCaptureHandled)
                {
                    // İlk render'da zaten başlatıldı; yeniden oynatılmaz, bitmesi beklenir
                    await WaitAnimVideoEndedAsync(pre, ViewModel.GetAnimVideoDurationSeconds(ViewModel.BeforeCapture));
                    _beforeCaptureHandled = false;
                    _animVideoSrc = null;
                    await InvokeAsync(StateHasChanged);
                    try { await Task.Delay(80, pre); } catch { }
                }
                else
                {
                    var src = ViewModel.GetAnimVideoSrc(ViewModel.BeforeCapture, "before_capture");
                    await PlayAnimVideoAsync(src, ShootingPageBlazorViewModel.IsAnimVideoFile(ViewModel.BeforeCapture), pre, ViewModel.GetAnimVideoDurationSeconds(ViewModel.BeforeCapture));
                }
                // Checks ct, not pre, so an interruption by a body shot continues past this point.
                if (ct.IsCancellationRequested) return;
            }

            // Skipped entirely once a body shot has arrived or when the camera body triggers the
            // photo.
            if (!isVideoMode && !isCameraTriggered && bodyShot is null)
            {
                var sayCheeseVideo = ViewModel.SayCheeseVideo;
                if (ViewModel.IsSayCheeseVideoVisible && sayCheeseVideo is not null)
                {
                    // Say-cheese videosu — oynat, bitince geri sayım
                    var sayCheeseSrc = ViewModel.GetAnimVideoSrc(sayCheeseVideo, "say_cheese");
                    // A say-cheese video, when configured and visible, replaces the timed text; it
                    // plays to its end before the countdown.
                    await PlayAnimVideoAsync(sayCheeseSrc, ShootingPageBlazorViewModel.IsAnimVideoFile(sayCheeseVideo), pre, ViewModel.GetAnimVideoDurationSeconds(sayCheeseVideo));
                }
                else
                {
                    // Video yok — 1.2 sn "say cheese" + 200 ms fade, sonra geri sayım
                    _showSayCheese = true;
                    // Fallback without a video: the text shows for 1200 ms, then 200 ms pass with
                    // it hidden, before the countdown.
                    await InvokeAsync(StateHasChanged);
                    await Task.Delay(1200, pre);
                    if (ct.IsCancellationRequested) return;
                    _showSayCheese = false;
                    await InvokeAsync(StateHasChanged);
                    await Task.Delay(200, pre);
                }
                if (ct.IsCancellationRequested) return;
            }

            // Desktop editing, fotoğrafçı modu veya gövde karesi varsa geri sayım yok.
            if (!isDesktopEditing && !isCameraTriggered && bodyShot is null)
            {
                // A zero or negative setting falls back to 5 seconds.
                var totalSeconds = ViewModel.CountdownTimerSeconds;
                if (totalSeconds <= 0) totalSeconds = 5;

                _showCountdown = true;
                _countdownNumber = totalSeconds;
                _remoteScreen?.Refresh();

                // Halka geçişsiz olarak tam boş konuma alınır, sonra her saniye dolar.
                _countdownResetting = true;
                // Reset draws the ring at its start value with _countdownResetting set; the 32 ms
                // pause lets that frame render before transitions resume.
                _countdownDashOffset = 515.22;
                _countdownPop = true;
                await InvokeAsync(StateHasChanged);

                try { await Task.Delay(32, pre); } catch { }
                if (ct.IsCancellationRequested) return;

                _countdownResetting = false;
                await InvokeAsync(StateHasChanged);

                // Lead time in ms; the camera is asked for the frame this much before zero to
                // offset shutter delay.
                shutterLeadMs = ViewModel.PhotoShutterLeadMs;
                // The view model gets the shortened duration: 5 seconds with a 200 ms lead gives
                // 4.8.
                ViewModel.MainCountdown_CountDownStarted(this, totalSeconds - shutterLeadMs / 1000.0, pre);

                // Geri sayım sesi (Ayarlar → Anons Sesleri).
                VoiceGuidanceHelper.PlayVoiceIfEnabled(ServiceHelper.GetService<ISettingsService>(),
                    ServiceHelper.GetService<AudioProcessorLibrary.Services.AudioProcessorLocalService>(), "VoiceCountdown");

                // Each second shows the number with pop for 400 ms, then without pop for 600 ms;
                // on the last second the 600 ms is cut by the lead, so 200 ms leaves 400 ms.
                for (int i = totalSeconds; i >= 1; i--)
                {
                    if (ct.IsCancellationRequested) return;
                    _countdownNumber = i;
                    _remoteScreen?.Refresh();
                    // Reports the remaining ms minus the lead: at i=3 with a 200 ms lead that is
                    // 2800.
                    ViewModel.MainCountdown_SecondsLeft(i * 1000 - shutterLeadMs);
                    _countdownPop = true;
                    // With 5 seconds, i=5 gives 515.22×4/5 = 412.176 and i=1 gives 0, so the ring
                    // fills as the number drops.
                    _countdownDashOffset = 515.22 * ((i - 1) / (double)totalSeconds);
                    await InvokeAsync(StateHasChanged);
                    await Task.Delay(400, pre);
                    _countdownPop = false;
                    await InvokeAsync(StateHasChanged);
                    await Task.Delay(i == 1 ? 600 - shutterLeadMs : 600, pre);
                }

                if (ct.IsCancellationRequested) return;
            }
        }
        catch (OperationCanceledException) when (bodyShot is not null && !ct.IsCancellationRequested)
        {
            // Reached only when a body shot interrupted the pre-capture steps and the flow itself
            // is still live; other cancellations go up to SafeStartCaptureFlowAsync. Overlays that
            // may be half-shown are cleared here.
            _showSayCheese = false;
            _animVideoSrc = null;
        }
        finally
        {
            // The body-shot handler is always detached, whether the steps finished, were
            // interrupted or failed.
            if (bodyShotHandler is not null && hybridCaptureService is not null)
                hybridCaptureService.CameraTriggeredPhotoReceived -= bodyShotHandler;
        }

        // Covers a countdown that ended early through a body shot, so both the screen and the
        // remote panel drop it.
        if (_showCountdown)
        {
            _showCountdown = false;
            _remoteScreen?.Refresh();
        }
        System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} geri sayım bitti"
            + (shutterLeadMs > 0 ? $" (sıfıra {shutterLeadMs} ms kala)" : "")
            + (bodyShot is not null ? " — gövde düğmesiyle kesildi" : ""));

        // A cancel during the last delay stops here, before any capture request is sent.
        if (ct.IsCancellationRequested) return;

        // Video sessions branch here: a normal video captures directly, and photographer video
        // waits for the body record button.
        if (isVideoMode)
        {
            _processingMessage = GetProcessingText("ProcessingVideoText", "ProcessingVideo");
            // Renders the video processing text before the capture call.
            if (!isCameraTriggered)
            {
                await InvokeAsync(StateHasChanged);
                await ViewModel.CaptureAsync();
                return;
            }
            await CapturePhotographerVideoAsync(ct);
            return;
        }

        // Photo path resets the processing text, since a guest or video run of this page may have
        // changed it.
        _processingMessage = GetProcessingText("ProcessingPhotoText", "ProcessingPhoto");

        // Fotoğrafçı modu akış sırasında devreye girdiyse gövde düğmesi beklenir
        if (!isCameraTriggered && !isDesktopEditing && bodyShot is null && ViewModel.IsCameraTriggeredCaptureActive)
        {
            // The camera came back during the countdown, so the flow now waits for the body button
            // instead of an app-triggered shot.
            isCameraTriggered = true;
            ViewModel.DiscardEarlierCameraTriggeredPhotos();
            System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} fotoğrafçı modu akış sırasında devreye girdi (kamera geri geldi) — gövde düğmesi beklenecek");
        }

        var settingsService = ServiceHelper.GetService<ISettingsService>();
        // Flash only for an app-triggered photo: off with desktop editing, camera trigger or a
        // body shot, and off when the setting is missing.
        var flashEnabled = (settingsService?.GetValue<bool?>("FlashEffectEnabled") ?? false) && !isDesktopEditing && !isCameraTriggered && bodyShot is null;
        var size = settingsService?.GetValue<int?>("FlashEffectThickness") ?? 41;
        // Size maps linearly to vmin: the default 41 gives 5 + 6.97 = 11.97, formatted "11.97"; 0
        // gives "5".
        _flashSizeVmin = (5.0 + size * 0.17).ToString("0.##", CultureInfo.InvariantCulture);
        _flashColor = settingsService?.GetValue<string>("FlashEffectColor") ?? "#FFFFFF";
        _showFlash = flashEnabled;

        // The selected camera carries the shutter, dial and live-view events used below; null
        // skips those hooks.
        var shutterCam = ServiceHelper.GetService<ICaptureService>()?.SelectedCamera;
        EventHandler? shutterHandler = null;
        EventHandler<bool>? photoDialHandler = null;
        if (isCameraTriggered)
        {
            // Sets up the photographer band. When live view must be off, the loading overlay is
            // dropped, because no frames will arrive.
            _photographerWaitText = ResolvePhotographerWaitText();
            _photographerWaitNoPreview = shutterCam?.CameraTriggeredCaptureNeedsLiveViewOff == true;
            _photographerPhotoDialInMovie = false;
            _showPhotographerWait = true;
            if (_photographerWaitNoPreview) _cameraLoading = false;

            // Gövde kadranı değişirse bekleme bandı buna göre değişir
            if (shutterCam is not null)
            {
                // Dial changes arrive from the camera, so they are marshalled to the renderer;
                // true means the dial is in movie position and the band asks for photo.
                photoDialHandler = (_, inMovie) => _ = InvokeAsync(() => { _photographerPhotoDialInMovie = inMovie; StateHasChanged(); });
                shutterCam.CameraTriggeredCaptureDialChanged += photoDialHandler;
            }
        }
        // Hibrit fotoğrafçı modu: gövde karesi zaten geldi, işleme ekranı hemen açılır.
        else if (bodyShot is not null)
        {
            // The body-shot frame already exists, so processing shows at once, unless auto trigger
            // hides all processing.
            _showProcessing = !ViewModel.IsAutoTriggerEnabled;
        }
        else if (!flashEnabled && !ViewModel.IsAutoTriggerEnabled)
        {
            // Deklanşör bildiren kamerada işleme ekranı deklanşör anında açılır.
            if (shutterCam?.SignalsShutterRelease == true)
            {
                // A camera that reports shutter release opens processing at that moment instead of
                // before the shot, so the preview stays live until the shutter fires.
                shutterHandler = (_, _) =>
                {
                    System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} deklanşör çalıştı — işleniyor açılıyor");
                    _ = InvokeAsync(() =>
                    {
                        _showProcessing = true;
                        StateHasChanged();
                    });
                };
                shutterCam.ShutterReleased += shutterHandler;
            }
            else
            {
                // Cameras without a shutter signal show processing before capture starts.
                _showProcessing = true;
            }
        }
        // Pushes the flash, band or processing overlay to the screen before the capture call.
        await InvokeAsync(StateHasChanged);

        // Flaş efektinin ekrana çizilmesi için kısa bekleme (webcam'de daha uzun)
        if (flashEnabled) await Task.Delay(ServiceHelper.GetService<ICaptureService>()?.SelectedCamera?.Id?.DeviceType?.Id == CameraTypeId.Webcam ? 500 : 80);

        // Fotoğrafçı modunda çekim süresiz bekleyebilir — akış iptal edilirse kamera beklemesi de iptal edilir.
        using var cancelCameraWait = isCameraTriggered
            ? ct.Register(() => ServiceHelper.GetService<ICaptureService>()?.CancelCaptureAsync())
            : default(CancellationTokenRegistration);
        // Camera-triggered capture may wait with no end, so the registration above cancels it
        // through the capture service when ct fires.
        try
        {
            // Hibrit yolda çekim gövde karesini kullanır.
            if (bodyShot is not null) hybridCaptureService!.UseCameraTriggeredPhotoForNextCapture(bodyShot);
            // The body-shot frame was handed to the capture service just before, so CaptureAsync
            // uses it instead of firing again.
            System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} çekim isteniyor (CaptureAsync)"
                + (isCameraTriggered ? " — fotoğrafçı modu, gövde düğmesi bekleniyor" : "")
                + (bodyShot is not null ? " — hibrit, gövde karesi alınacak" : ""));
            // Review does not open here; it opens when the view model raises CaptureCompleted,
            // handled in HandleCaptureCompletedAsync.
            await ViewModel.CaptureAsync();
            System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} çekim akışı döndü, fotoğraf ekrana gidiyor");
        }
        finally
        {
            // Handlers are detached even if capture throws; detach errors are ignored so the
            // overlay reset below still runs.
            if (shutterHandler is not null && shutterCam is not null)
            {
                try { shutterCam.ShutterReleased -= shutterHandler; }
                catch { }
            }
            if (photoDialHandler is not null && shutterCam is not null)
            {
                try { shutterCam.CameraTriggeredCaptureDialChanged -= photoDialHandler; }
                catch { }
            }
            _photographerPhotoDialInMovie = false;
            _showPhotographerWait = false;
            // Processing stays up after capture, waiting for HandleCaptureCompletedAsync, except
            // under auto trigger.
            _showProcessing = !ViewModel.IsAutoTriggerEnabled;
            _showFlash = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Fotoğrafçı modu videosu: kayda biz basmıyoruz — gövde kayıt düğmesi bekleniyor. Kayıt başlayınca
    /// bant gizlenir, kayıt durunca işleme ekranına geçilir.
    /// </summary>
    private async Task CapturePhotographerVideoAsync(CancellationToken ct)
    {
        // Shows the band and waits on CaptureAsync while the camera body starts and stops
        // recording; the camera events only switch band and overlay state.
        var captureService = ServiceHelper.GetService<ICaptureService>();
        var videoCam = captureService?.SelectedCamera;
        _photographerWaitText = ResolvePhotographerWaitText();
        _photographerWaitNoPreview = videoCam?.CameraTriggeredVideoNeedsLiveViewOff == true;
        _photographerRecording = false;
        _photographerDialNotMovie = false;
        _showPhotographerWait = true;

        if (_photographerWaitNoPreview)
            _cameraLoading = false;

        // Recording start only flips the flag; the stop handler hides the recording widget and
        // moves to the video processing screen.
        EventHandler startedHandler = (_, _) => _ = InvokeAsync(() => { _photographerRecording = true; StateHasChanged(); });
        EventHandler stoppedHandler = (_, _) => _ = InvokeAsync(() =>
        {
            ViewModel.ShowRecordingWidget = false;
            EnterVideoProcessingScreen();
            StateHasChanged();
        });
        // Gövde kadranı video konumunda değilse bant bunu bildirir.
        EventHandler<bool> dialHandler = (_, inMovie) => _ = InvokeAsync(() => { _photographerDialNotMovie = !inMovie; StateHasChanged(); });

        // Without a selected camera, the band shows but no recording events update it.
        if (videoCam is not null)
        {
            videoCam.RecordingStarted += startedHandler;
            videoCam.RecordingStopped += stoppedHandler;
            videoCam.CameraTriggeredVideoDialChanged += dialHandler;
        }
        // Kayıt hiç başlamazsa çekim süresiz bekler — akış iptal edilirse çekim de iptal edilir.
        using var cancelVideoWait = ct.Register(() => captureService?.CancelCaptureAsync());
        try
        {
            await InvokeAsync(StateHasChanged);
            System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} çekim isteniyor (CaptureAsync) — fotoğrafçı modu videosu, gövde kayıt düğmesi bekleniyor");
            // May wait as long as the body never starts recording; cancelling ct cancels the
            // capture through the registration above.
            await ViewModel.CaptureAsync();
            System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} fotoğrafçı videosu çekim akışı döndü");
        }
        finally
        {
            if (videoCam is not null)
            {
                try
                {
                    videoCam.RecordingStarted -= startedHandler;
                    videoCam.RecordingStopped -= stoppedHandler;
                    videoCam.CameraTriggeredVideoDialChanged -= dialHandler;
                }
                catch { }
            }
            // Clears the band flags whether capture returned, failed or was cancelled.
            _showPhotographerWait = false;
            _photographerRecording = false;
            _photographerDialNotMovie = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Leaves review and hands control to ContinueCommand. The confirmed image stays in the preview
    /// area, so nothing blank shows while the next step loads. It returns early if review is not
    /// open, for example after the auto-confirm timer raced a tap.
    /// </summary>
    private async void OnContinueClicked()
    {
        StopAutoConfirmCountdown();
        if (!_showReview) return;
        // Onaylanan kare, sonraki adıma geçilene kadar önizleme alanında kalır; review videoları durdurulur.
        _livePreviewImageSrc = _reviewImageSrc;
        // Review sources are cleared after the image is copied to the preview field; clearing them
        // first would leave the preview empty.
        _showReview = false;
        _reviewImageSrc = null;
        _reviewVideoSrc = null;
        // Pauses autoplay videos so review video sound does not keep playing; JS failures are
        // ignored.
        try { await JS.InvokeVoidAsync("pauseAllAutoplayVideos"); } catch { }
        await InvokeAsync(StateHasChanged);

        // The view model is expected to call back OnPlayContinueVideoAsync, registered in
        // OnInitialized.
        ViewModel.ContinueCommand.Execute(null);
    }

    /// <summary>
    /// Plays the after-capture voice, then the after-capture animation when visible, then accepts
    /// the capture. For multi-slot sessions with a capture still pending it runs the next flow
    /// inline.
    /// </summary>
    private async Task OnPlayContinueVideoAsync()
    {
        VoiceGuidanceHelper.PlayVoiceIfEnabled(ServiceHelper.GetService<ISettingsService>(),
            ServiceHelper.GetService<AudioProcessorLibrary.Services.AudioProcessorLocalService>(), "VoiceAfterCapture");
        // After-capture animasyonu bitene kadar beklenir, sonra çekim kabul edilir.
        if (ViewModel.IsAfterCaptureVisible)
        {
            // A 300 ms pause precedes the animation; disposal during it stops everything.
            await Task.Delay(300);
            if (_disposed) return;
            // Uses the current flow's token, so starting a new flow or disposing cancels this
            // animation; with no flow yet, it cannot be cancelled.
            var ct = _countdownCts?.Token ?? CancellationToken.None;
            var afterSrc = ViewModel.GetAnimVideoSrc(ViewModel.AfterCapture, "after_capture");
            await PlayAnimVideoAsync(afterSrc, ShootingPageBlazorViewModel.IsAnimVideoFile(ViewModel.AfterCapture), ct, ViewModel.GetAnimVideoDurationSeconds(ViewModel.AfterCapture));
        }
        if (_disposed) return;
        // Accepted only after the animation ends; the next flow is awaited here, not fired and
        // forgotten.
        ViewModel.AcceptCurrentCapture();

        // Çok kareli oturumda sıradaki çekim başlatılır.
        if (ViewModel.IsCapturePending && ViewModel.TotalCaptureSlots > 1)
            await StartCaptureFlowAsync();
    }

    /// <summary>
    /// Clears review, resets view-model UI state and runs ShootAgainCommand, then restarts the flow
    /// 500 ms later through SafeStartCaptureFlowAsync on the renderer.
    /// </summary>
    private void OnRetakeClicked()
    {
        StopAutoConfirmCountdown();
        JS.InvokeVoidAsync("pauseAllAutoplayVideos");
        _showReview = false;
        _reviewImageSrc = null;
        _reviewVideoSrc = null;
        ViewModel.ResetUIState();
        ViewModel.ShootAgainCommand.Execute(null);
        _ = Task.Delay(500).ContinueWith(_ => InvokeAsync(SafeStartCaptureFlowAsync));
    }

    /// <summary>
    /// Same restart as a retake, triggered by the view model; it also clears processing and flash,
    /// which may still be up after a failed capture.
    /// </summary>
    private void OnCaptureRetryRequested()
    {
        StopAutoConfirmCountdown();
        JS.InvokeVoidAsync("pauseAllAutoplayVideos");
        _showReview = false;
        _reviewImageSrc = null;
        _reviewVideoSrc = null;
        _showProcessing = false;
        _showFlash = false;
        ViewModel.ResetUIState();
        InvokeAsync(StateHasChanged);
        _ = Task.Delay(500).ContinueWith(_ => InvokeAsync(SafeStartCaptureFlowAsync));
    }

    /// <summary>
    /// Closes review and runs the view model's cancel only when CancelCommand exists and can
    /// execute; the notification is sent just before it.
    /// </summary>
    private void OnReviewCancelClicked()
    {
        StopAutoConfirmCountdown();
        JS.InvokeVoidAsync("pauseAllAutoplayVideos");
        _showReview = false;
        _reviewImageSrc = null;
        _reviewVideoSrc = null;
        // With no executable cancel, review still closes without notifying.
        if (ViewModel.CancelCommand?.CanExecute(null) == true)
        {
            ViewModel.NotifyReviewCancelClicked();
            ViewModel.CancelCommand.Execute(null);
        }
    }

    /// <summary>
    /// Review ekranındaki zaman aşımı dolunca oturum iptal edilir.
    /// </summary>
    private async Task OnTimeoutExpiredAsync()
    {
        // The timer is stopped first so it cannot press Continue after the session was cancelled.
        StopAutoConfirmCountdown();
        if (ViewModel.CancelCommand?.CanExecute(null) == true)
        {
            ViewModel.CancelCommand.Execute(null);
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Review ekranında ayarlı süre dolunca Continue otomatik basılır; süre 0 ise otomatik onay yoktur.
    /// </summary>
    private void StartAutoConfirmCountdown()
    {
        // Cancels any earlier timer before reading the new duration, so at most one timer is live.
        _autoConfirmCts?.Cancel();

        var seconds = ViewModel.AutoConfirmTimeoutSeconds;
        // 0 or negative disables auto-confirm; the old source is cancelled but kept until the next
        // Stop.
        if (seconds <= 0)
        {
            _autoConfirmSeconds = 0;
            return;
        }

        _autoConfirmSeconds = seconds;
        // New key and token for this run; StopAutoConfirmCountdown cancels the token.
        _autoConfirmAnimKey++;
        _autoConfirmCts = new CancellationTokenSource();
        var token = _autoConfirmCts.Token;

        // After the delay, Continue is pressed only if review is still open and the continue
        // button is visible, so a timer that outlives review does nothing.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(seconds), token);
                if (token.IsCancellationRequested || _disposed) return;
                await InvokeAsync(() =>
                {
                    if (_showReview && ViewModel.ShowContinueButton)
                    {
                        OnContinueClicked();
                    }
                });
            }
            catch (OperationCanceledException) { }
        });
    }

    /// <summary>
    /// Safe to call repeatedly; it nulls the source after cancelling it.
    /// </summary>
    private void StopAutoConfirmCountdown()
    {
        _autoConfirmCts?.Cancel();
        _autoConfirmCts = null;
        _autoConfirmSeconds = 0;
    }

    #endregion

    #region Review & State Events

    /// <summary>
    /// Event handler that hands off to the async handler without awaiting it.
    /// </summary>
    private void OnCaptureCompleted(object? sender, CaptureResultEntity e)
    {
        _ = HandleCaptureCompletedAsync(e);
    }

    /// <summary>
    /// Picks the review image or video, keeps the captured frame in the preview area, then waits
    /// for that image to load (or for the processing timeout) before opening review. Under auto
    /// trigger it only pauses for the processing time and shows no review.
    /// </summary>
    private async Task HandleCaptureCompletedAsync(CaptureResultEntity e)
    {
        if (_disposed) return;

        // Processing text is set here too, because the event may follow a path that did not set
        // it.
        _processingMessage = ViewModel.IsVideoSession
            ? GetProcessingText("ProcessingVideoText", "ProcessingVideo")
            : GetProcessingText("ProcessingPhotoText", "ProcessingPhoto");
        // Processing overlay is forced on, except under auto trigger.
        _showProcessing = !ViewModel.IsAutoTriggerEnabled;
        _showReview = false;

        // Review kaynağı: sonuç medyası; yoksa son thumbnail.
        if (e.ResultMediaLocalId > 0)
        {
            // Video sessions get a stream plus its cover image; photos get only the full-size
            // image.
            if (ViewModel.IsVideoSession)
            {
                _reviewVideoSrc = ViewModel.GetVideoStreamSrc(e.ResultMediaLocalId);
                _reviewImageSrc = ViewModel.GetVideoCoverSrc(e.ResultMediaLocalId);
            }
            else
            {
                _reviewVideoSrc = null;
                _reviewImageSrc = ViewModel.GetFullSizeSrc(e.ResultMediaLocalId);
            }
        }
        else if (ViewModel.CapturedThumbnails.Count > 0)
        {
            _reviewVideoSrc = null;
            // Without a result id, the newest thumbnail ([^1]) stands in for the review source;
            // with no thumbnails either, the sources keep their previous values.
            var lastThumb = ViewModel.CapturedThumbnails[^1];
            _reviewImageSrc = ViewModel.IsVideoSession
                ? ViewModel.GetVideoCoverSrc(lastThumb.LocalId)
                : ViewModel.GetFullSizeSrc(lastThumb.LocalId);
        }

        // Onay ekranı, kare önizleme alanında yüklenince (en geç işleme süresi dolunca) açılır.
        System.Threading.Tasks.TaskCompletionSource<bool>? imageSettled = null;
        // Load waiting only applies to the img preview, not canvas, and only when there is a
        // source; RunContinuationsAsynchronously keeps OnLastCaptureImageSettled from running this
        // method's continuation inline.
        if (!ViewModel.IsAutoTriggerEnabled && !ViewModel.UseCanvasPreview
            && !string.IsNullOrEmpty(_reviewImageSrc))
        {
            imageSettled = new System.Threading.Tasks.TaskCompletionSource<bool>(
                System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            // Aynı kare zaten ekrandaysa yüklenmesi beklenmez
            if (_livePreviewImageSrc == _reviewImageSrc) imageSettled.TrySetResult(true);
            // Publishes the source so OnLastCaptureImageSettled can complete it when the preview
            // image loads.
            _lastCaptureImageSettled = imageSettled;
        }
        var swReveal = System.Diagnostics.Stopwatch.StartNew();
        if (!ViewModel.IsAutoTriggerEnabled)
        {
            // Showing the result in the preview area is what makes the image load and signal the
            // wait above.
            _livePreviewImageSrc = _reviewImageSrc;
        }

        // Yeni thumbnail'in animasyonu 700 ms sonra kapatılır.
        _animatedThumbLocalId = e.ResultMediaLocalId;
        // Clears the thumbnail highlight after 700 ms; it runs independently of the review wait.
        _ = Task.Run(async () =>
        {
            await Task.Delay(700);
            await InvokeAsync(() => { _animatedThumbLocalId = 0; StateHasChanged(); });
        });

        await InvokeAsync(StateHasChanged);

        // Video sessions allow 4000 ms, photos 2500 ms.
        var processingDurationMs = ViewModel.IsVideoSession
            ? EffectProcessingDurationMs
            : DefaultProcessingDurationMs;
        if (imageSettled is not null)
        {
            // Review opens on load or timeout, whichever comes first; the field is cleared only if
            // no newer capture has replaced it.
            await Task.WhenAny(imageSettled.Task, Task.Delay(processingDurationMs));
            if (_lastCaptureImageSettled == imageSettled) _lastCaptureImageSettled = null;
            System.Diagnostics.Trace.WriteLine($"[CAPTIME] {DateTime.Now:HH:mm:ss.fff} onay ekranı açılıyor: "
                + (imageSettled.Task.IsCompleted ? $"görsel yüklendi ({swReveal.ElapsedMilliseconds} ms)" : $"süre doldu ({processingDurationMs} ms)"));
        }
        else
        {
            // Without a load signal, the full processing time is always waited.
            await Task.Delay(processingDurationMs);
        }
        if (_disposed) return;
        // Processing hides in both branches below; auto trigger then just drops the sources.
        _showProcessing = false;

        // Otomatik tetiklemede onay ekranı gösterilmez.
        if (ViewModel.IsAutoTriggerEnabled)
        {
            _reviewImageSrc = null;
            _reviewVideoSrc = null;
        }
        else
        {
            // Review opens and the auto-confirm timer starts together.
            _showReview = true;
            StartAutoConfirmCountdown();
        }
        // The still frame leaves the preview area now that review covers it or the flow moves on.
        _livePreviewImageSrc = null;

        await InvokeAsync(StateHasChanged);

        if (!ViewModel.IsAutoTriggerEnabled)
        {
            // Fits review media after the review render, so the elements exist; errors are
            // ignored.
            try { await JS.InvokeVoidAsync("AiAssetsUtils.fitReviewMedia"); }
            catch { }

            // Review videosunun sesi ayara göre ayarlanır; oynatıcı henüz hazır değilse birkaç kez denenir.
            if (ViewModel.IsVideoSession && !string.IsNullOrEmpty(_reviewVideoSrc))
            {
                // Up to 5 tries 30 ms apart while the player appears; a JS error stops the
                // retries.
                for (var i = 0; i < 5; i++)
                {
                    try
                    {
                        // Muted when the result sound setting is off; blocked sound playback falls
                        // back to muted.
                        if (await JS.InvokeAsync<bool>("eval", ReviewVideoSoundJs(!ViewModel.IsResultVideoSoundOn)))
                            break;
                    }
                    catch { break; }
                    await Task.Delay(30);
                }
            }
        }
    }

    /// <summary>
    /// Runs for every view-model state change; it starts and stops the recording clock on edges of
    /// ShowRecordingWidget and then re-renders.
    /// </summary>
    private async void OnStateChanged()
    {
        if (_disposed) return;

        // Only a false-to-true change starts the clock, so repeated true states do not reset it.
        if (ViewModel.ShowRecordingWidget && !_wasRecordingVisible)
        {
            _wasRecordingVisible = true;
            StartRecordingClock();
        }
        else if (!ViewModel.ShowRecordingWidget && _wasRecordingVisible)
        {
            _wasRecordingVisible = false;
            StopRecordingClock();
        }

        try { await InvokeAsync(StateHasChanged); } catch { }
    }

    /// <summary>
    /// Ticks every second: it counts elapsed time, or the remaining time for photographer video
    /// with a limit. At the limit it waits 500 ms, hides the widget and opens video processing.
    /// </summary>
    private void StartRecordingClock()
    {
        StopRecordingClock();
        _recordingClockCts = new CancellationTokenSource();
        var ct = _recordingClockCts.Token;
        var maxSeconds = ViewModel.RecordingDurationSeconds;
        // Fotoğrafçı modu videosunda kalan süre geri sayılır; normal modda geçen süre gösterilir.
        var countDown = _photographerVideo && maxSeconds > 0;
        // The clock starts at the full limit when counting down, otherwise at "00:00".
        _recordingSeconds = 0;
        _recordingTimeText = countDown ? FormatRecordingTime(maxSeconds) : "00:00";

        _ = Task.Run(async () =>
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    await Task.Delay(1000, ct);
                    if (ct.IsCancellationRequested) break;

                    // With a 30-second limit counting down, after 12 ticks the text is "00:18";
                    // the Math.Max keeps it at "00:00" instead of going negative.
                    _recordingSeconds++;
                    _recordingTimeText = FormatRecordingTime(countDown
                        ? Math.Max(0, maxSeconds - _recordingSeconds)
                        : _recordingSeconds);
                    await InvokeAsync(StateHasChanged);

                    // A limit of 0 means no limit, and the clock runs until stopped.
                    if (maxSeconds > 0 && _recordingSeconds >= maxSeconds)
                    {
                        await Task.Delay(500, ct);
                        ViewModel.ShowRecordingWidget = false;
                        EnterVideoProcessingScreen();
                        await InvokeAsync(StateHasChanged);
                        break;
                    }
                }
            }
            catch (TaskCanceledException) { }
        });
    }

    /// <summary>
    /// Minutes are not capped at 59: 125 gives "02:05" and 3600 gives "60:00".
    /// </summary>
    internal static string FormatRecordingTime(int s) => $"{s / 60:00}:{s % 60:00}";

    /// <summary>
    /// Cancels and disposes the loop's source; the loop ends through its TaskCanceledException
    /// catch.
    /// </summary>
    private void StopRecordingClock()
    {
        _recordingClockCts?.Cancel();
        _recordingClockCts?.Dispose();
        _recordingClockCts = null;
        _recordingSeconds = 0;
        _recordingTimeText = "00:00";
    }

    /// <summary>Kayıt bitince (süre doldu / durduruldu) video işleme ekranına geçilir.</summary>
    private void EnterVideoProcessingScreen()
    {
        // No-op after disposal, for photo sessions, or when processing is already showing, so the
        // recording stop event and the clock limit cannot enter it twice.
        if (_disposed || _showProcessing) return;
        if (!ViewModel.IsVideoSession) return;

        _processingMessage = GetProcessingText("ProcessingVideoText", "ProcessingVideo");
        _showProcessing = true;
        ViewModel.ShowStopRecording = false;
        ViewModel.ShowCancelButton = false;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Oturum temizlenince açık kalan işleme ve flaş katmanları kapatılır.
    /// </summary>
    private void OnSessionCleared()
    {
        // Acts only when processing or flash is actually showing, so it avoids needless renders.
        if (_disposed || (!_showProcessing && !_showFlash)) return;
        _showProcessing = false;
        _showFlash = false;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sets _disposed first so background tasks stop touching state, then cancels the timers,
    /// detaches every view-model handler and stops the JS poller and videos. The view model is
    /// disposed last, after its handlers are detached.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        if (_remoteScreen is not null) Remote.Registry.Unregister(_remoteScreen);
        _countdownCts?.Cancel();
        _countdownCts?.Dispose();
        _autoConfirmCts?.Cancel();
        _autoConfirmCts?.Dispose();
        StopRecordingClock();
        ViewModel.StateChanged -= OnStateChanged;
        ViewModel.CaptureCompleted -= OnCaptureCompleted;
        ViewModel.FirstFrameReceived -= OnFirstFrameReceived;
        ViewModel.CaptureRetryRequested -= OnCaptureRetryRequested;
        ViewModel.SessionCleared -= OnSessionCleared;
        ViewModel.SetPlayContinueVideoHandler(null);

        try { await JS.InvokeVoidAsync("CameraPoller.stop"); }
        catch { }

        try { await JS.InvokeVoidAsync("pauseAllAutoplayVideos"); }
        catch { }

        // This page disposes the view model, so it must not be shared with anything that outlives
        // the page.
        ViewModel.Dispose();
    }

    /// <summary>
    /// Uzaktan kumanda paneline bu ekranın durumunu ve kullanılabilir eylemlerini bildirir.
    /// </summary>
    private GalriVio.RemoteControlLibrary.Core.Models.KioskState BuildRemoteState()
    {
        // Priority is review, then countdown, then processing or idle; only the first matching
        // state's actions are reported.
        var state = new GalriVio.RemoteControlLibrary.Core.Models.KioskState();
        if (_showReview)
        {
            if (ViewModel.ShowContinueButton)
                state.Actions.Add(RemoteAction(RemoteContinue, ViewModel.ContinueButtonText, GalriVio.RemoteControlLibrary.Core.Enums.RemoteActionStyle.Primary));
            if (ViewModel.ShowShootAgainButton)
                state.Actions.Add(RemoteAction(RemoteRetake, ViewModel.ShootAgainButtonText, GalriVio.RemoteControlLibrary.Core.Enums.RemoteActionStyle.Secondary));
            // A negative cancel position hides cancel both on screen and on the panel.
            if (ViewModel.CancelPos >= 0)
                state.Actions.Add(RemoteAction(RemoteCancel, ViewModel.CancelButtonText, GalriVio.RemoteControlLibrary.Core.Enums.RemoteActionStyle.Danger));
            return state;
        }
        if (_showCountdown)
        {
            state.Title = ViewModel.SayCheeseText;
            state.Progress = new GalriVio.RemoteControlLibrary.Core.Models.RemoteProgress { Countdown = _countdownNumber };
            if (ViewModel.ShowCancelButton)
                state.Actions.Add(RemoteAction(RemoteCaptureCancel, ViewModel.CancelButtonText, GalriVio.RemoteControlLibrary.Core.Enums.RemoteActionStyle.Danger));
            return state;
        }
        state.Title = _processingMessage;
        // Misafir uzaktan çekimde sıradaki medya isteği bildirilir.
        var guestIndex = ViewModel.GuestCaptureIndex;
        // Only in guest remote capture with a valid index; the total is at least 1, and received
        // and next index are both the current index.
        if (ViewModel.IsGuestRemoteCapture && guestIndex >= 0)
            state.MediaRequest = new GalriVio.RemoteControlLibrary.Core.Models.RemoteMediaRequest
            {
                Kind = ViewModel.IsVideoSession
                    ? GalriVio.RemoteControlLibrary.Core.Enums.RemoteMediaType.Video
                    : GalriVio.RemoteControlLibrary.Core.Enums.RemoteMediaType.Image,
                Total = Math.Max(1, ViewModel.GuestCaptureTotal),
                Received = guestIndex,
                NextCaptureIndex = guestIndex
            };
        return state;
    }

    /// <summary>
    /// Every remote action is built enabled and assigned to the operator role.
    /// </summary>
    private static GalriVio.RemoteControlLibrary.Core.Models.RemoteAction RemoteAction(
        string id, string label, GalriVio.RemoteControlLibrary.Core.Enums.RemoteActionStyle style) =>
        new() { Id = id, Label = label, Style = style, Role = GalriVio.RemoteControlLibrary.Core.Enums.RemoteRole.Operator, Enabled = true };

    /// <summary>
    /// Returns false when the action does not fit the current state, so the panel can tell it was
    /// ignored. Actions run on the renderer through InvokeAsync.
    /// </summary>
    private async Task<bool> ExecuteRemoteAsync(string actionId, System.Collections.Generic.IReadOnlyDictionary<string, string> args)
    {
        // Geri sayım sırasında uzaktan çekim iptali
        if (actionId == RemoteCaptureCancel)
        {
            // Capture cancel is accepted only while the countdown and the cancel button are both
            // showing.
            if (!_showCountdown || !ViewModel.ShowCancelButton) return false;
            await InvokeAsync(() =>
            {
                ViewModel.NotifyCaptureCancelClicked();
                ViewModel.CancelCommand.Execute(null);
            });
            return true;
        }

        // The remaining actions are valid only on the review screen.
        if (!_showReview) return false;
        // Maps the action ids to the same handlers the on-screen buttons use; unknown ids return
        // false.
        Action? action = actionId switch
        {
            RemoteContinue => OnContinueClicked,
            RemoteRetake => OnRetakeClicked,
            RemoteCancel => OnReviewCancelClicked,
            _ => null
        };
        if (action is null) return false;
        await InvokeAsync(action);
        return true;
    }

    #endregion

    #region Component boot-strap

    [Inject] private GalriVio.Client.RemoteControlLibrary.Services.RemoteControlService Remote { get; set; } = default!;
    private DelegateRemoteScreen? _remoteScreen;
    private const string RemoteContinue = "continue";
    private const string RemoteRetake = "retake";
    private const string RemoteCancel = "cancel";
    private const string RemoteCaptureCancel = "capture_cancel";

    [Inject] private GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces.IGuestContentTexts Texts { get; set; } = default!;

    /// <summary>
    /// Maps a 0–8 position on a 3×3 grid to CSS. Position 4 gives row 1, column 1, giving "top:
    /// 50%; left: 50%; translate(-50%,-50%)". Position 5 gives "top: 50%; right: 2.5%;
    /// translateY(-50%)". Negative hides the button, and rows other than 0 and 2 use the middle
    /// row.
    /// </summary>
    private static string CancelGridStyle(int pos)
    {
        if (pos < 0) return "display: none;";
        var row = pos / 3;
        var col = pos % 3;
        var top = row switch { 0 => "top: 3.5%;", 2 => "bottom: 3.5%;", _ => "top: 50%;" };
        var left = col switch { 0 => "left: 2.5%;", 1 => "left: 50%;", _ => "right: 2.5%;" };
        var translate = (row, col) switch
        {
            (1, 1) => "transform: translate(-50%,-50%);",
            (1, _) => "transform: translateY(-50%);",
            (_, 1) => "transform: translateX(-50%);",
            _ => ""
        };
        return $"{top} {left} {translate}";
    }

    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// True only while the band is showing and the camera keeps live view off.
    /// </summary>
    private bool PhotographerPreviewOff => _showPhotographerWait && _photographerWaitNoPreview;

    /// <summary>
    /// The band text swaps to a dial hint when the dial is in the wrong position: not in movie for
    /// video, in movie for photo.
    /// </summary>
    private string? PhotographerBandText =>
        _photographerVideo
            ? (_photographerDialNotMovie ? Texts.Get("SwitchCameraToMovie") : _photographerWaitText)
            : (_photographerPhotoDialInMovie ? Texts.Get("TurnDialToPhoto") : _photographerWaitText);

    /// <summary>Ayardaki metin; boşsa ya da "[...]" yer tutucusuysa içerik metni.</summary>
    private string GetProcessingText(string settingKey, string contentKey)
    {
        // Setting lookup failures fall back to the content text instead of throwing.
        try
        {
            var text = ServiceHelper.GetService<ISettingsService>()?.GetValue<string>(settingKey);
            // A bracketed value such as "[x]" counts as a placeholder and is replaced; values
            // shorter than 3 characters, such as "[]", are kept.
            if (!string.IsNullOrWhiteSpace(text) && (text.Length < 3 || text[0] != '[' || text[^1] != ']'))
                return text;
        }
        catch { }
        return Texts.Get(contentKey);
    }

    /// <summary>Fotoğrafçı bekleme bandı metni: ayar yoksa varsayılan, boşsa bant gösterilmez.</summary>
    private string? ResolvePhotographerWaitText()
    {
        // A missing setting gives the default text, and an empty or whitespace-only setting gives
        // null, which hides the band. A bracketed placeholder such as "[x]" also gives the
        // default; anything else is returned trimmed.
        string? text = null;
        try
        {
            text = ServiceHelper.GetService<ISettingsService>()?.GetValue<string>("ShootingScreenWaitingForPhotographer");
        }
        catch { }
        if (text is null) return Texts.Get("WaitingForPhotographer");
        text = text.Trim();
        if (text.Length == 0) return null;
        if (text.Length >= 3 && text[0] == '[' && text[^1] == ']') return Texts.Get("WaitingForPhotographer");
        return text;
    }
    #endregion
}
