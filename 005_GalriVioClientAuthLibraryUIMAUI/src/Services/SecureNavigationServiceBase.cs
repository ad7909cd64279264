/*
 * Provides a shared navigation skeleton that listens to the auth service and replaces the window's
 * root page to match the login state. Start subscribes once to login-status and force-update
 * events and replays states that arrived before subscription. Each handler runs its work through
 * RunOnUiAsync, which catches and logs errors so the app keeps running. A login passes a
 * product-overridable gate before OnLoggedInAsync; a logout runs OnLoggedOutAsync and then shows
 * AuthShell. NavigationState records the last root kind so RecreateCurrentShellAsync can rebuild
 * it.
 */
using System.Diagnostics;
using System.Linq;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using Microsoft.Maui.Controls;


namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Tüm uygulamalarda ortak navigasyon iskeleti: oturum açılınca ana uygulamaya,
    /// kapanınca giriş ekranına, zorunlu güncellemede güncelleme ekranına
    /// pencerenin kök sayfası takaslanarak (SwapRootPageAsync) geçilir.
    /// </summary>
    public abstract class SecureNavigationServiceBase : ISecureNavigationService, IShellRecreator, IResumeLoggedInWindow
    {
        /// <summary>
        /// 0 until Start runs; Interlocked.Exchange lets only the first caller subscribe, even
        /// across threads.
        /// </summary>
        private int _started;
        /// <summary>
        /// Last login state acted on; null means none yet, so the next event of either value
        /// navigates.
        /// </summary>
        private bool? _lastNavigatedLoggedInState;

        /// <summary>Oturum açıkken ana uygulamaya geçildiğinde ürünün ek ön-yükleri.</summary>
        protected abstract Task OnLoggedInAsync();


        /// <summary>Ürünün açılış ekranına geçiş.</summary>
        public abstract Task NavigateToMainApplicationAsync(List<MainApplicationParameter>? appStartParameters = null);

        protected IAuthService AuthService { get; }
        protected IAppTelemetry Telemetry { get; }
        protected IUiDispatcher Ui { get; }

        protected SecureNavigationServiceBase(
            IAuthService authService,
            IAppTelemetry telemetry,
            IUiDispatcher ui)
        {
            AuthService = authService;
            Telemetry = telemetry;
            Ui = ui;
        }

        /// <summary>
        /// Set after each swap call here and read by RecreateCurrentShellAsync; it starts at the
        /// enum's default value.
        /// </summary>
        protected NavigationState NavigationState { get; set; }

        /// <inheritdoc />
        public NavigationState CurrentNavigationState => NavigationState;

        /// <summary>Oturum/giriş akışını başlatır; yalnızca ilk çağrı etkilidir.</summary>
        public void Start()
        {
            if (Interlocked.Exchange(ref _started, 1) == 1)
            {
                return;
            }

            AuthService.LoginStatusChanged += OnLoginStatusChanged;
            Trace.WriteLine($"[AUTHCP] SecureNav SUBSCRIBED to LoginStatusChanged (IsLoggedin={AuthService.IsLoggedin})");

            // Oturum abonelikten önce açıldıysa mevcut durum bir kez üretilir.
            if (AuthService.IsLoggedin)
            {
                Trace.WriteLine("[AUTHCP] SecureNav LATCH — IsLoggedin=true (event abonelikten ÖNCE fire etmiş)");
                // The guard keeps this replay from navigating twice if the event later arrives
                // with true as well.
                OnLoginStatusChanged(this, true);
            }

            AuthService.ForceUpdateRequired += OnForceUpdateRequired;

            // Zorunlu güncelleme olayı abonelikten önce fırlatıldıysa kaçırılmaz.
            if (AuthService.IsForceUpdatePending)
            {
                Trace.WriteLine("[ForceUpdate] SecureNav — IsForceUpdatePending=true (event kaçmış) → OnForceUpdateRequired");
                OnForceUpdateRequired();
            }
        }

        /// <summary>
        /// Force-update navigation bypasses the login guard, so each event or pending flag swaps in
        /// a new update shell.
        /// </summary>
        private void OnForceUpdateRequired() => RunOnUiAsync("force-update", NavigateToForceUpdateAsync);

        /// <summary>
        /// Clearing the guard lets the next login event navigate again, even with the previous
        /// value.
        /// </summary>
        protected void ResetLoginNavigationGuard() => _lastNavigatedLoggedInState = null;
        protected void MarkLoginNavigated(bool isLoggedIn) => _lastNavigatedLoggedInState = isLoggedIn;
        /// <summary>
        /// A replay still passes through the guard, so it has effect only if the state differs or
        /// ResetLoginNavigationGuard ran first.
        /// </summary>
        protected void ReplayLoginStatus(bool isLoggedIn) => OnLoginStatusChanged(this, isLoggedIn);

        private void OnLoginStatusChanged(object? sender, bool isLoggedIn)
        {
            StartupTimer.Log($"OnLoginStatusChanged IsLoggedIn={isLoggedIn}");
            Trace.WriteLine($"[AUTHCP] nav_ENTRY IsLoggedIn={isLoggedIn} lastNav={_lastNavigatedLoggedInState}");

            if (_lastNavigatedLoggedInState == isLoggedIn)
            {
                StartupTimer.Log("OnLoginStatusChanged skip (state degismedi)");
                return; // aynı durumu iki kez gösterme
            }
            // The guard is updated before dispatch, so a second identical event arriving while the
            // first is queued is skipped. A gate that returns false still leaves the guard at
            // true.
            _lastNavigatedLoggedInState = isLoggedIn;

            var navSw = Stopwatch.StartNew();
            Trace.WriteLine($"[AUTHCP] nav_dispatch_to_mainthread (IsLoggedIn={isLoggedIn})");
            // An exception in these steps is logged by RunOnUiAsync and not rethrown, so the guard
            // keeps the new value even when navigation failed.
            RunOnUiAsync(isLoggedIn ? "login" : "logout", async () =>
            {
                Trace.WriteLine($"[AUTHCP] nav_mainthread_ENTERED (dispatch-bekleme={navSw.ElapsedMilliseconds}ms, IsLoggedIn={isLoggedIn})");
                if (!isLoggedIn)
                {
                    // Oturum kapandı.
                    await OnLoggedOutAsync();
                    await NavigateToAuthenticationAsync();
                    return;
                }

                // Ürünün giriş-sonrası kapısı false dönerse gezinme burada durur.
                if (!await RunPostLoginGateAsync())
                {
                    Trace.WriteLine("[AUTHCP] post-login kapisi gezinmeyi durdurdu (urun ContinueAfterLoginGateAsync ile devam ettirecek)");
                    return;
                }

                await OnLoggedInAsync();

            });
        }

        /// <summary>
        /// Giriş-sonrası kapı. true ⇒ devam; false ⇒ gezinmeyi durdur, ürün hazır olunca
        /// <see cref="ContinueAfterLoginGateAsync"/> ile sürer.
        /// </summary>
        protected virtual Task<bool> RunPostLoginGateAsync() => Task.FromResult(true);

        /// <summary>
        /// Oturum açıksa pencereyi giriş-sonrası kapıdan geçirerek ana uygulamaya geri getirir.
        /// </summary>
        public Task ResumeLoggedInWindowAsync()
        {
            // With no session the action does nothing; the window is not sent to login.
            return RunOnUiAsync("resume-window", async () =>
            {
                if (AuthService.IsLoggedin)
                {
                    if (!await RunPostLoginGateAsync())
                    {
                        Trace.WriteLine("[AUTHCP] resume_window: post-login kapisi gezinmeyi durdurdu");
                        return;
                    }

                    await OnLoggedInAsync();
                    return;
                }
            });
        }

        /// <summary>
        /// Ürün kendi giriş-sonrası kapısını tamamlayınca çağırır; kapının atladığı
        /// <see cref="OnLoggedInAsync"/>'i sürer.
        /// </summary>
        public Task ContinueAfterLoginGateAsync()
        {
            // The session is checked again at call time; if it has closed, nothing runs.
            return RunOnUiAsync("login-continue", async () =>
            {
                if (!AuthService.IsLoggedin)
                {
                    Trace.WriteLine("[AUTHCP] ContinueAfterLoginGateAsync: oturum kapali → atlandi");
                    return;
                }

                await OnLoggedInAsync();
            });
        }

        /// <summary>
        /// These hooks do nothing by default; OnLoggedOutAsync runs before the login shell is
        /// built, and OnLeavingForAuthenticationAsync runs right before the swap.
        /// </summary>
        protected virtual Task OnLoggedOutAsync() => Task.CompletedTask;
        protected virtual Task OnLeavingForAuthenticationAsync() => Task.CompletedTask;

        // ==========================  GEZİNME  ==========================

        public virtual async Task NavigateToAuthenticationAsync()
        {
            await OnLeavingForAuthenticationAsync();
            // Uses the AuthShell from ServiceHelper when it returns one, otherwise a new login
            // shell.
            await SwapRootPageAsync(ServiceHelper.GetService<AuthShell>() ?? new AuthShell());
            NavigationState = NavigationState.Auth;
        }

        /// <summary>
        /// Zorunlu sürüm güncellemesi: kök sayfa güncelleme ekranını gösteren AuthShell ile değiştirilir.
        /// </summary>
        public virtual async Task NavigateToForceUpdateAsync()
        {
            // Always a new shell, since the forced-update variant is chosen only by the
            // constructor argument.
            await SwapRootPageAsync(new AuthShell(forceUpdate: true));
            NavigationState = NavigationState.Auth;
        }

        /// <summary>Ürünler kendi ekranından çıkış yapabilsin diye açık arayüz üyesi.</summary>
        public virtual Task LogoutAsync() => AuthService.LogoutAsync();

        /// <summary>
        /// Without an override, settings and pause both lead to the product's main application
        /// page.
        /// </summary>
        public virtual Task NavigateToSettingsAsync() => NavigateToMainApplicationAsync();
        public virtual Task NavigateToPauseAsync() => NavigateToMainApplicationAsync();

        public virtual Task ShowOverlayLoading(string message) => Task.CompletedTask;
        public virtual Task HideOverlayLoading() => Task.CompletedTask;
        /// <summary>
        /// The base class always reports ready; subclasses may override this.
        /// </summary>
        public virtual bool CheckReadyForApplicationRunBackground() => true;

        // ==========================  GHOSTTAB KURTARICI  ==========================

        /// <summary>
        /// Pencere kökünü şu anki navigasyon durumuna göre yeniden yaratır.
        /// </summary>
        public virtual Task RecreateCurrentShellAsync()
        {
            Trace.WriteLine($"[WebView2][RECREATE] shell yeniden yaratılıyor (state={NavigationState})");
            // Any state other than Auth or Settings, including the default, rebuilds the main
            // application.
            return NavigationState switch
            {
                NavigationState.Auth => NavigateToAuthenticationAsync(),
                NavigationState.Settings => NavigateToSettingsAsync(),
                _ => NavigateToMainApplicationAsync(),
            };
        }

        /// <summary>Pencerenin root content page'ini SEKMESİZ atomik takasla değiştirir.</summary>
        protected async Task SwapRootPageAsync(Page page)
        {
            // Telemetry is signalled and awaited before the swap happens.
            await Telemetry.SignalShellSwapAsync();

            await Ui.InvokeAsync(() =>
            {
                var window = Application.Current?.Windows.FirstOrDefault();
                // Without a window the page is dropped, yet callers still set NavigationState
                // afterwards because nothing here reports the failure.
                if (window == null)
                {
                    Trace.WriteLine($"[AUTHCP] SwapRootPage: pencere yok → {page.GetType().Name} atanamadi");
                    return;
                }

                Trace.WriteLine($"[GhostTab] SwapRootPage: {window.Page?.GetType().Name ?? "null"} → {page.GetType().Name} (hash={page.GetHashCode()})");
                // Assigning Window.Page replaces the whole root in one step instead of pushing
                // onto a navigation stack.
                window.Page = page;
            });
        }

        /// <summary>UI üzerinde aksiyon çalıştırır; hata varsa loglayıp akışı bozmaz.</summary>
        protected Task RunOnUiAsync(string what, Func<Task> action) =>
            Ui.InvokeAsync(async () =>
            {
                try
                {
                    // Awaiting inside the try also catches faults from async steps, not just
                    // synchronous throws.
                    await action();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[AUTHCP] nav {what} HATA: {ex.GetType().Name}: {ex.Message}");
                    // The step name lets telemetry tell login, logout, force-update, resume and
                    // continue failures apart.
                    Telemetry.Log("navigation_failed", ("step", what), ("error", ex.GetType().Name));
                }
            });
    }
}
