using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.InAppLibrary.UI.MAUI.Helpers;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Services;
using CommunityToolkit.Maui.Views;
using Microsoft.AspNetCore.Components.WebView.Maui;
using GalriVio.Client.UserDataLibrary.Interfaces;
using System.Diagnostics;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;

/// <summary>
/// Owns the root page of the first window. It swaps between the auth, force-update, Settings and
/// booth screens, records NavigationState after each swap, and rebuilds the booth or Settings after
/// the window or the WebView is recreated.
/// </summary>
public class SecureNavigationService : SecureNavigationServiceBase
{
    private readonly IAuthService _authService;
    private readonly EventManagementService _eventManagement;
    private readonly ICaptureService _captureService;
    private readonly IUserDialogNotifier _userDialogNotifier;
    private readonly UserActivityMonitor _userActivityMonitor;
    private readonly IKioskAutoStartService _kioskAutoStart;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// Holds the parameters of the last NavigateToMainApplicationAsync call, so a recreated window
    /// or shell reopens the booth in the same mode. Null reopens through AppShell with
    /// SharingStationMode off.
    /// </summary>
    private List<MainApplicationParameter>? _lastAppStartParameters;
    /// <summary>
    /// Cancels the pending auto-hide of the loading overlay. Each ShowOverlayLoading call replaces
    /// it.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    public SecureNavigationService(
        IAuthService authService,
        EventManagementService eventManagementService,
        ICaptureService captureService,
        IUserDialogNotifier userDialogNotifier,
        UserActivityMonitor userActivityMonitor,
        IKioskAutoStartService kioskAutoStart,
        IAppTelemetry telemetry,
        IUiDispatcher ui)
        : base(authService, telemetry, ui)
    {
        _authService = authService;
        _eventManagement = eventManagementService;
        _captureService = captureService;
        _userDialogNotifier = userDialogNotifier;
        _userActivityMonitor = userActivityMonitor;
        _kioskAutoStart = kioskAutoStart;
        _telemetry = telemetry;
    }

    // ════════════════════════════════════════════════════════════════════════
    //  SHELL SWAP HELPERS (non-interactive neighbor panes / white flash fix)
    //   Capture OLD page + WebView BEFORE the swap  -> tear down NEW page after.
    // ════════════════════════════════════════════════════════════════════════
    private (ContentPage? oldContentPage, BlazorWebView? oldWebView) CaptureOldPageWebView()
    {
        // Only the first window is inspected, the same one every swap below writes to.
        var oldPage = Application.Current?.Windows?.FirstOrDefault()?.Page;
        if (oldPage == null) return (null, null);

        // Shell: get the actual displayed child page (CurrentPage) not the Shell wrapper
        if (oldPage is Shell shell)
            oldPage = shell.CurrentPage ?? oldPage;

        // Only a ContentPage whose content is directly a BlazorWebView is captured. Any other root
        // gives (null, null).
        if (oldPage is ContentPage cp && cp.Content is BlazorWebView bw)
            return (cp, bw);

        return (null, null);
    }

    private void CleanupWebViewInBackground(ContentPage? oldContentPage, BlazorWebView? oldWebView)
    {
        // WebView2 is intentionally kept alive for the entire app lifetime.
        // Disposing it causes MetadataFileNotFoundException because the WebView2 SDK
        // tries to re-initialize the CoreWebView2 environment during teardown.
        // The old ContentPage holding a disposed BlazorWebView causes MAUI
        // "Latest content page doesn't have a BlazorWebView" error on the next startup.
        // Letting the GC collect the page naturally is safe and eliminates both crashes.
    }

    /// <summary>
    /// The state is reset to Auth so the next NavigateToSettingsAsync is not skipped by its
    /// early return. Then the screen from before is restored: a paused booth, the booth, or the
    /// login replay.
    /// </summary>
    public void OnWindowRecreated()
    {
        // Read before the reset below, because the restore choice depends on it.
        var oldState = NavigationState;
        Trace.WriteLine($"[AUTHCP] OnWindowRecreated — nav guard reset (IsLoggedin={_authService.IsLoggedin}, oncekiEkran={oldState})");
        ResetLoginNavigationGuard();
        NavigationState = NavigationState.Auth;

        if (!_authService.IsLoggedin) return;

        if (oldState == NavigationState.InApp)
        {
            // Duraklatılmış booth restore: duraklatma yeni pencerede de sürdürülür.
            var pauseService = ServiceHelper.GetService<Client.SettingsLibrary.UI.MAUI.Services.AppPauseManager>();
            if (pauseService?.IsPaused == true)
            {
                // The mark is set before the queued navigation runs. On failure it is cleared
                // again before ReplayLoginStatus(true), so the app still reaches Settings.
                MarkLoginNavigated(true); // sweep ilk navigasyon için
                Trace.WriteLine("[AUTHCP] OnWindowRecreated → duraklatılmış booth restore");
                // This is queued rather than awaited, so OnWindowRecreated returns before the
                // navigation runs and exceptions must be handled inside the lambda.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try { await NavigateToPauseAsync(); }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"[AUTHCP] duraklatılmış booth restore HATA: {ex.GetType().Name} {ex.Message} → Settings'e düşülüyor");
                        ResetLoginNavigationGuard();
                        ReplayLoginStatus(true);
                    }
                });
                return;
            }

            // Kiosk (booth) restore: sweep burada booth'a gidip guard'ı kendi
            // navigasyonunu yaparak kapatır.
            if (!CheckReadyForApplicationRunBackground())
            {
                // Kamera henüz seçilmemiş — Kiosk'ta bırakma (GalriVio dialog
                // spam'i); Settings'e düş.
                Trace.WriteLine("[AUTHCP] OnWindowRecreated → booth restore ATLANDI (kamera hazır değil) → Settings");
                ReplayLoginStatus(true);
                return;
            }
            // This check is the dialog-free one. NavigateToMainApplicationAsync checks again with
            // the dialog variant and returns without a swap if the camera has gone by then.
            var kioskParams = _lastAppStartParameters;
            MarkLoginNavigated(true); // sweep ilk navigasyon için
            Trace.WriteLine($"[AUTHCP] OnWindowRecreated → booth restore (params={kioskParams?.Count ?? 0})");
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try { await NavigateToMainApplicationAsync(kioskParams); }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[AUTHCP] OnWindowRecreated booth restore HATA: {ex.GetType().Name} {ex.Message} → Settings'e düşülüyor");
                    ResetLoginNavigationGuard();
                    ReplayLoginStatus(true);
                }
            });
        }
        else
        {
            // Any state other than InApp, including Settings and Auth, is restored through the
            // login replay rather than by direct navigation.
            ReplayLoginStatus(true);
        }
    }

    protected override Task OnLoggedOutAsync()
    {
        _eventManagement.CloseCurrentEvent();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The booth is entered only when auto-start is handed out, an event with settings appears
    /// within 30 s, a camera is selected within 15 s, login is still valid and the licence allows
    /// it. Worst case is 15 + 30 + 15 = 60 s before falling back to Settings.
    /// </summary>
    protected override async Task OnLoggedInAsync()
    {
        var sw = Stopwatch.StartNew();
        bool enteredBooth = false;

        // ── KİOSK AUTO-START: login sonrası "Select Event" ekranı hiç görünmez ──
        bool autoStart = _kioskAutoStart != null && _kioskAutoStart.TryConsumeAutoStart();
        if (autoStart)
        {
            // Login 15 sn'ye kadar tamamlanmadıysa kurtarılmış oturumla devam et.
            await LoginFanOutBarrier.WaitAsync(TimeSpan.FromSeconds(15));

            var targetId = await WaitForKioskEventReadyAsync(TimeSpan.FromSeconds(30));

            // Beklerken login düştü ya da force-update geldi → genel yol
            if (targetId.HasValue && !CanNavigateAfterLogin())
                targetId = null;

            if (targetId.HasValue)
            {
                // Set before the camera wait, so a fallback to Settings still has this event
                // selected.
                _eventManagement.SetCurrentEvent(targetId.Value);

                var cameraReady = await WaitForCameraReadyAsync(TimeSpan.FromSeconds(15));

                // Wedge-restart oturumunda kamera yoksa Settings kamera sekmesiyle açılsın.
                if (!cameraReady && _kioskAutoStart.WasWedgeRestart)
                {
                    try
                    {
                        var cameraSettingsVm = Client.CommonLibrary.Helpers.ServiceHelper
                            .GetService<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.SettingsLayoutViewModel>();
                        if (cameraSettingsVm != null)
                            cameraSettingsVm.PendingStartupRoute = "eventsettings?tab=camera";
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"[AUTOSTART] PendingStartupRoute req yazılamadı: {ex.Message}");
                    }
                }

                // Booth'a yalnızca kamera hazırsa girilir; aksi hâlde Settings'e düşülür.
                if (cameraReady && CanNavigateAfterLogin())
                {
                    // The current event is read again after the awaits, and the target event is
                    // set again if it differs.
                    var currentAfterBarrier = _eventManagement.CurrentEvent;
                    if (currentAfterBarrier == null
                        || currentAfterBarrier.LocalId != targetId.Value)
                    {
                        _eventManagement.SetCurrentEvent(targetId.Value);
                        currentAfterBarrier = _eventManagement.CurrentEvent;
                    }

                    // A null Settings list or a count of 0 both fail this check, so such an event
                    // never enters the booth.
                    if (currentAfterBarrier?.Settings?.Count > 0)
                    {
                        bool boothAllowed;
                        // A licence check that throws counts as not allowed.
                        try
                        {
                            boothAllowed = PhotoBoothRunModeExtensions.IsBoothAllowedByLicense(
                                ServiceHelper.GetService<ISettingsService>(),
                                ServiceHelper.GetService<IDeviceLicenseInfoManager>());
                        }
                        catch (Exception)
                        {
                            boothAllowed = false;
                        }

                        if (boothAllowed)
                        {
                            // Auto-start always takes the standalone KioskPage route, with sharing
                            // station mode off.
                            await NavigateToMainApplicationAsync(new List<MainApplicationParameter>
                            {
                                new() { Key = "BlazorKiosk" }
                            });
                            enteredBooth = true;
                        }
                    }
                }
            }
        }

        // Auto-start booth'a girmediyse: eski davranış = Settings →
        // kullanıcı manuel event seçip Kiosk'a girer.
        // Login düştüyse ya da force-update bekliyorsa Settings yüklenmez.
        bool settingsFallbackNeeded = autoStart && !enteredBooth && !CanNavigateAfterLogin();
        // Settings is skipped only when auto-start ran and login dropped or a force-update is
        // pending. For example, autoStart=false always loads Settings. autoStart=true with the
        // booth not entered and still logged in loads Settings. autoStart=true after a logout
        // loads nothing.
        if (!enteredBooth && !settingsFallbackNeeded)
        {
            StartupTimer.Log("NavigateToSettingsAsync basladi (event-driven)");
            await NavigateToSettingsAsync();
            StartupTimer.Log("NavigateToSettingsAsync tamamlandi");
        }
    }

    /// <summary>
    /// Event listesi dolana kadar bekler; önce son kullanılan event, yoksa son seçilen
    /// ya da ilk event alınır. Ayarları olan event'in LocalId'si döner, yoksa null.
    /// </summary>
    private async Task<int?> WaitForKioskEventReadyAsync(TimeSpan timeout)
    {
        // The remembered event wins if it is in the list. Otherwise the last selected event is
        // used, then the first.
        var preferredId = _kioskAutoStart?.GetLastEventLocalId();
        var sw = Stopwatch.StartNew();
        // Polls every 200 ms, so a 30 s timeout is about 150 checks. An event without settings is
        // not swapped for another one: the loop waits for its settings to load.
        while (sw.Elapsed < timeout)
        {
            if (!_authService.IsLoggedin || _authService.IsForceUpdatePending)
                return null;

            var events = _eventManagement.GetEventsList();
            if (events != null && events.Count > 0)
            {
                var target = preferredId is { } pid
                    ? events.FirstOrDefault(e => e.LocalId == pid)
                    : null;
                target ??= _eventManagement.GetLastSelectedEvent() ?? events.FirstOrDefault();

                if (target?.Settings?.Count > 0)
                    return target.LocalId;
            }
            await Task.Delay(200);
        }
        return null;
    }

    /// <summary>
    /// Seçili bir kamera olana kadar hata popup'ı göstermeden bekler.
    /// </summary>
    /// <returns>Kamera hazırsa true; login düştüyse, force-update bekliyorsa ya da
    /// süre dolduğunda hâlâ kamera yoksa false.</returns>
    private async Task<bool> WaitForCameraReadyAsync(TimeSpan timeout)
    {
        var sw = Stopwatch.StartNew();
        // About 75 polls in 15 s. No dialog is shown while polling.
        while (sw.Elapsed < timeout)
        {
            if (!_authService.IsLoggedin || _authService.IsForceUpdatePending)
                return false; // login monitörü bunu zaten iptal edecek

            if (CheckReadyForApplicationRunBackground())
                return true;

            await Task.Delay(200);
        }

        // Timeout: son bir kez kontrol et
        Debug.WriteLine("[AUTOSTART] WaitForCameraReadyAsync timed out");
        // One last check catches a camera selected during the final interval.
        return CheckReadyForApplicationRunBackground();
    }

    /// <summary>
    /// WebView2 tarayıcı süreci kapandıktan sonra o anki shell'i aynı navigasyonu
    /// tekrarlayarak yeniden kurar. Settings ve Kiosk dışındaki durumlarda login
    /// ekranına gidilir.
    /// </summary>
    public override async Task RecreateCurrentShellAsync()
    {
        var state = NavigationState;
        Trace.WriteLine($"[WebView2][RECREATE] BrowserProcessExited sonrası shell yeniden yaratılıyor (state={state})");

        switch (state)
        {
            case NavigationState.Settings:
                // Reset the guard first: the sweep's NavigateToSettingsAsync
                // early-returns (`NavigationState == Settings → SKIP`) and
                // would not re-create the shell.
                NavigationState = NavigationState.Auth;
                // On failure the state goes back to Settings before rethrowing, so the caller sees
                // the state it started from.
                try
                {
                    await NavigateToSettingsAsync();
                }
                catch
                {
                    NavigationState = NavigationState.Settings;
                    throw;
                }
                break;
            case NavigationState.InApp:
                // Duraklatılmış booth restore edilirse Kiosk yerine Pause'a dön.
                var pauseSvc = Client.CommonLibrary.Helpers.ServiceHelper.GetService<Client.SettingsLibrary.UI.MAUI.Services.AppPauseManager>();
                // Checked before NavigateToMainApplicationAsync, because that call clears
                // IsPaused.
                if (pauseSvc?.IsPaused == true)
                {
                    Trace.WriteLine($"[WebView2][RECREATE] duraklatilmis kiosk geri kuruluyor");
                    await NavigateToPauseAsync();
                    break;
                }
                var prevKioskParams = _lastAppStartParameters;
                Trace.WriteLine($"[WebView2][RECREATE] kiosk geri kuruluyor (params={prevKioskParams?.Count ?? 0})");
                await NavigateToMainApplicationAsync(prevKioskParams);
                break;
            default:
                await NavigateToAuthenticationAsync();
                break;
        }
    }

    /// <summary>
    /// Shell değişiminden önce açık modalları kapatır; en fazla başlangıçta
    /// açık olan modal sayısı kadar pop yapılır.
    /// </summary>
    private static async Task DismissModalStackAsync(string target)
    {
        try
        {
            // ModalStack is read and popped on the main thread.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var nav = Application.Current?.Windows?.FirstOrDefault()?.Page?.Navigation;
                int openCount = nav?.ModalStack.Count ?? 0;
                if (nav == null || openCount == 0) return;
                Trace.WriteLine($"[NAVMODAL] swap->{target}: {openCount} acik modal kapatiliyor ({string.Join(",", nav.ModalStack.Select(p => p.GetType().Name))})");
                // Bounded by the starting count, so a modal pushed while popping cannot keep the
                // loop going. It also stops early once the stack is empty. A failure is logged and
                // swallowed so the page swap still happens.
                for (int i = 0; i < openCount && nav.ModalStack.Count > 0; i++)
                    await nav.PopModalAsync(animated: false);
            });
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[NAVMODAL] swap->{target}: modal kapatilamadi {ex.GetType().Name}: {ex.Message}");
        }
    }

    public override async Task NavigateToAuthenticationAsync()
    {
        // Order: media is stopped and silenced, the old page is captured before the swap, the swap
        // is signalled, modals are closed, then the page is replaced.
        StopSessionPlaylist("auth");
        await Blazor.Services.BoothMediaSilencer.MuteAllAsync("auth");
        var (oldPage, oldWebView) = CaptureOldPageWebView();
        await _telemetry.SignalShellSwapAsync();
        await DismissModalStackAsync("auth");
        var authCP = ServiceHelper.GetService<AuthShell>();
        Application.Current!.Windows[0].Page = authCP;
        // Auth rather than a new state, so a later NavigateToSettingsAsync is not skipped.
        NavigationState = NavigationState.Auth;
        CleanupWebViewInBackground(oldPage, oldWebView);
    }

    public override async Task NavigateToForceUpdateAsync()
    {
        var (oldPage, oldWebView) = CaptureOldPageWebView();
        await _telemetry.SignalShellSwapAsync();
        await DismissModalStackAsync("forceupdate");
        // A new AuthShell built with forceUpdate, not the one resolved from the service
        // container.
        var authCP = new AuthShell(forceUpdate: true);
        Application.Current!.Windows[0].Page = authCP;
        NavigationState = NavigationState.Auth;
        CleanupWebViewInBackground(oldPage, oldWebView);
    }

    public override async Task NavigateToMainApplicationAsync(List<MainApplicationParameter>? appStartParameters = null)
    {
        // Restart sonrası restore için parametreleri sakla
        _lastAppStartParameters = appStartParameters;

        GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.BoothChromeViewModel.ResetForNewMainAppSession();
        EnsureAppOverlayLoaded();
        // With no camera, a dialog is shown and nothing is swapped. NavigationState stays
        // unchanged.
        if (!CheckReadyForApplicationRun()) return;

        var (oldPage, oldWebView) = CaptureOldPageWebView();
        await _telemetry.SignalShellSwapAsync();

        // Yeni oturum duraklatılmamış başlar.
        var pauseSvc = ServiceHelper.GetService<Client.SettingsLibrary.UI.MAUI.Services.AppPauseManager>();
        // NavigateToPauseAsync sets this back to true after its own swap.
        if (pauseSvc != null) pauseSvc.IsPaused = false;

        // Ensure WelcomePopup shows after navigating to MainApplication
        var photoBoothSettings = ServiceHelper.GetService<PhotoBoothSettings>();
        photoBoothSettings.ShouldShowWelcomePopup = true;
        
        // SharingStationMode: null parameters give false. With BlazorKiosk it is true only if
        // SharingStation is also present. Without BlazorKiosk, SharingStation sets it true,
        // otherwise it is left as before. For example, [BlazorKiosk, SharingStation] opens
        // KioskPage with the mode on, [SharingStation] opens AppShell with the mode on, and []
        // opens AppShell with the mode unchanged.
        if (appStartParameters != null)
        {
            var kioskParam = appStartParameters.FirstOrDefault(x => x.Key.Equals("BlazorKiosk", StringComparison.OrdinalIgnoreCase));
            if (kioskParam != null)
            {
                // Check for sharing station param
                var sharingStationParam = appStartParameters.FirstOrDefault(x => x.Key.Equals("SharingStation", StringComparison.OrdinalIgnoreCase));
                bool isSharingMode = sharingStationParam != null;
                photoBoothSettings.SharingStationMode = isSharingMode;

                // Direct navigation to Standalone KioskPage without MAUI Shell overhead
                var kioskPage = ServiceHelper.GetService<KioskPage>();
                // If KioskPage cannot be resolved, this falls through to the AppShell path.
                if (kioskPage != null) 
                {
                    await DismissModalStackAsync("kiosk");
                    try
                    {
                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            Application.Current!.Windows[0].Page = kioskPage; // Set page on the UI/Dispatcher thread.
                        });
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    
                    // Sends the Blazor router to its home route after the page is shown.
                    ServiceHelper.GetService<GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services.AppNavigationManager>()?.NavigateToHome();

                    // Set only after the swap succeeded. An exception from the swap leaves the
                    // previous state.
                    NavigationState = NavigationState.InApp;
                    CleanupWebViewInBackground(oldPage, oldWebView);

                    // Kiosk restore için son event kaydı
                    _kioskAutoStart?.RememberLastEvent(_eventManagement?.CurrentEvent?.LocalId);

                    return;
                }
            }

            // Handle other parameters like SharingStation if not in Kiosk
            if (appStartParameters.Count > 0)
            {
                var sharingStationParam = appStartParameters.FirstOrDefault(x => x.Key.Equals("SharingStation", StringComparison.OrdinalIgnoreCase));
                if (sharingStationParam != null)
                {
                     photoBoothSettings.SharingStationMode = true;
                }
            }
        }
        else
        {
            photoBoothSettings.SharingStationMode = false;
        }

        await DismissModalStackAsync("app");
        Application.Current!.Windows[0].Page = ServiceHelper.GetService<AppShell>();
        ((OverlayState)Application.Current!.Resources["OverlayState"]).Show();
        NavigationState = NavigationState.InApp;
        CleanupWebViewInBackground(oldPage, oldWebView);
    }

    /// <summary>
    /// The state is InApp here too, so the recreate paths check IsPaused to come back to this
    /// screen. Without a KioskPage nothing is swapped, although the swap has already been
    /// signalled.
    /// </summary>
    public override async Task NavigateToPauseAsync()
    {
        EnsureAppOverlayLoaded();

        var (oldPage, oldWebView) = CaptureOldPageWebView();
        await _telemetry.SignalShellSwapAsync();

        // Pause ekranında SharingStation modu ve hoş geldin popup'ı kapalı.
        var settingsSvc = ServiceHelper.GetService<PhotoBoothSettings>();
        if (settingsSvc != null)
        {
            settingsSvc.SharingStationMode = false;
            settingsSvc.ShouldShowWelcomePopup = false;
        }

        var kioskPage = ServiceHelper.GetService<KioskPage>();
        if (kioskPage != null)
        {
            await DismissModalStackAsync("pause");
            Application.Current!.Windows[0].Page = kioskPage;

            ServiceHelper.GetService<GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services.AppNavigationManager>()?.NavigateToHome();

            var pauseSvc = ServiceHelper.GetService<Client.SettingsLibrary.UI.MAUI.Services.AppPauseManager>();
            if (pauseSvc != null)
                pauseSvc.IsPaused = true;

            // Full screen is entered 200 ms after the swap, on a background task that is not
            // awaited.
            _ = Task.Run(async () => { await Task.Delay(200); await FullScreenHelper.EnterFullScreenAsync(); });
            NavigationState = NavigationState.InApp;
            CleanupWebViewInBackground(oldPage, oldWebView);
        }
    }

    /// <summary>
    /// Player failures are ignored so a screen swap is never blocked.
    /// </summary>
    private void StopSessionPlaylist(string reason)
    {
        // Ekran değişiminde çalan oturum müziği durdurulur.
        try
        {
            var player = ServiceHelper.GetService<Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio.SessionPlaylistPlayer>();
            if (player != null)
                player.StopAndAdvance();
        }
        catch (Exception) { /* not critical */ }
    }

    /// <summary>
    /// Callers that must rebuild Settings reset NavigationState first, as RecreateCurrentShellAsync
    /// does.
    /// </summary>
    public override async Task NavigateToSettingsAsync()
    {
        // Re-entering while already in Settings is a no-op.
        if (NavigationState == NavigationState.Settings)
        {
            StartupTimer.Log("NavSettings: SKIP (already in Settings)");
            return;
        }

        StopSessionPlaylist("settings");
        await Blazor.Services.BoothMediaSilencer.MuteAllAsync("settings");
        StartupTimer.Log("NavSettings: EnsureAppOverlay");
        EnsureAppOverlayLoaded();
        var photoBoothSettings = ServiceHelper.GetService<PhotoBoothSettings>();
        if (photoBoothSettings != null) photoBoothSettings.SharingStationMode = false;

        StartupTimer.Log("NavSettings: ExitFullScreen");
        // Full screen is left before the swap.
        await FullScreenHelper.ExitFullScreenAsync();

        StartupTimer.Log("NavSettings: MainThread page swap basladi");
        await _telemetry.SignalShellSwapAsync();
        await DismissModalStackAsync("settings");

        // Page swap MUST be on main thread
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // A failed swap is only logged. NavigationState still becomes Settings below.
            try
            {
                // ══ WHITE FLASH FIX ══════════════════════════════════════════════
                // Grab old content page + WebView BEFORE switching page.
                var (oldPage, oldWebView) = CaptureOldPageWebView();

                StartupTimer.Log("NavSettings: SettingsShell resolve");
                var settingsShell = ServiceHelper.GetService<SettingsShell>();

                Application.Current!.Windows[0].Page = settingsShell;
                StartupTimer.Log("NavSettings: Page atandi, overlay hide");

                // Hide loading overlay
                ((OverlayState)Application.Current!.Resources["OverlayState"]).Hide();

                // Activity monitoring is stopped while Settings is shown.
                _userActivityMonitor.Stop();

                CleanupWebViewInBackground(oldPage, oldWebView);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[AUTHCP] NavigateToSettings ERR: {ex.Message}");
            }
        });

        StartupTimer.Log("NavSettings: page swap tamamlandi");
        NavigationState = NavigationState.Settings;
    }

  

    /// <summary>
    /// Only a selected camera counts as ready. IsReconnecting is only logged, and no dialog is
    /// shown, which is why polling and restore use this check.
    /// </summary>
    public override bool CheckReadyForApplicationRunBackground()
    {
        var selectedCamera = _captureService.SelectedCamera;
        Debug.WriteLine($"[AUTHCP] CheckReady: IsReconnecting={_captureService.IsReconnecting}, SelectedCamera={selectedCamera?.Id.UniqueId ?? "NULL"}");
        if (selectedCamera == null)
            return false;
        return true;
    }

    private bool CheckReadyForApplicationRun()
    {
        ICaptureDevice? selectedCamera = _captureService.SelectedCamera;
        Debug.WriteLine($"[AUTHCP] CheckReady: IsReconnecting={_captureService.IsReconnecting}, SelectedCamera={selectedCamera?.Id.UniqueId ?? "NULL"}");

        if (selectedCamera == null)
        {
            if (_captureService.IsReconnecting)
            {
                // The dialog is not awaited. False is returned at once.
                _userDialogNotifier.ShowDialogMessageAsync(GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Warning, "Camera is still connecting. Please wait until it is ready and try again.", "Camera Connecting", "OK");
            }
            else
            {
                _userDialogNotifier.ShowDialogMessageAsync(GalriVio.Client.CommonLibrary.Interfaces.UserDialogNotifierType.Error, "Camera Not Selected", "Start App Error", "OK");
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Cancels the previous auto-hide, then hides after 10 s unless cancelled first. For example, a
    /// show at 0 s and another at 6 s hide at 16 s.
    /// </summary>
    public override Task ShowOverlayLoading(string message)
    {
        ((OverlayState)Application.Current!.Resources["OverlayState"]).ShowLoading(message);
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            var token = _cancellationTokenSource.Token;
            await Task.Delay(10000, token);
            if (token.IsCancellationRequested) return;
            ((OverlayState)Application.Current!.Resources["OverlayState"]).HideLoading();
        }, _cancellationTokenSource.Token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Also cancels the pending auto-hide, so it cannot fire after a later show.
    /// </summary>
    public override Task HideOverlayLoading()
    {
        ((OverlayState)Application.Current!.Resources["OverlayState"]).HideLoading();
        _cancellationTokenSource?.Cancel();
        return Task.CompletedTask;
    }

    // ════════════════════════════════════════════════
    //  HELPERS
    // ════════════════════════════════════════════════

    private void EnsureAppOverlayLoaded()
    {
    }

    // Login tamam ve force-update beklemiyorsa ekran geçişine izin verilir.
    private bool CanNavigateAfterLogin() => _authService.IsLoggedin && !_authService.IsForceUpdatePending;
}
