/*
 * Application root for the photo booth app: it keeps the screen awake, runs startup work, and
 * builds each window around a shell resolved from the service container. The constructor stores
 * injected services, merges the overlay resources and schedules a delayed initialisation of two
 * window helpers. OnStart, OnSleep and OnResume initialise or clean up those helpers and request
 * or release screen wakefulness. CreateWindow reads and updates the static `_createWindowCount`
 * and `_previousWindow`, so that state outlives any single App instance. Each new window first
 * detaches windows from an earlier run whose handler has died, and every window after the first
 * triggers navigation recovery once it is created.
 */
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Resources.Styles;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.UserDataLibrary.Interfaces.ErrorReporting;
using GalriVio.Client.UserDataLibrary.Services.ErrorReporting;
using WindowHelper = GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers.WindowHelper;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI;

public partial class App : Application
{
    private readonly IPagePreloader _preloader;
    private readonly ISettingsSubPagePreloader _settingsPreloader;
    private readonly IApiClientService _apiClientService;
    private readonly ApplicationVersionLogService _applicationInformationService;
    private bool _preloaded;
    private readonly ScreenAwakeService _screenAwakeService;
    /// <summary>
    /// Static so the CultureChanged subscription in OnStart is added once per process, even if
    /// OnStart runs again or a new App instance is built.
    /// </summary>
    private static bool _preferredLanguageHooked;

    private static void LogStartupTime(string milestone) => StartupTimer.Log(milestone);

    /// <summary>
    /// One-shot flag per App instance; OnAnyPageAppearing clears it so the version check runs only
    /// on the first page that appears.
    /// </summary>
    bool check = true;

    public App(
        IApiClientService apiClientService,
        IPagePreloader preloader,
        ISettingsSubPagePreloader settingsPreloader,
        ScreenAwakeService screenAwakeService,
        ApplicationVersionLogService applicationInformationService)
    {
        // Milestones go to StartupTimer so startup phases can be timed in order.
        LogStartupTime("App Constructor başladı");
        _apiClientService = apiClientService;
        LogStartupTime("App InitializeComponent başlıyor");
        InitializeComponent();
        LogStartupTime("App InitializeComponent tamamlandı");
        ConfigureHandlers();
        _screenAwakeService = screenAwakeService;
        // Null-conditional, so a missing service is skipped; the same request is repeated in
        // OnStart, OnResume and on every page appearance.
        _screenAwakeService?.RequestAwake();

        PageAppearing += OnAnyPageAppearing;

        _preloader = preloader;
        _settingsPreloader = settingsPreloader;
        _applicationInformationService = applicationInformationService;
        try
        {
            // Any exception here is swallowed, so the app still starts without these merged
            // resources; the PIN handlers below need an OverlayState entry under the key
            // "OverlayState" in Current.Resources.
            Current.Resources.MergedDictionaries.Add(new AppOverlay());
        }
        catch
        {
        }
        LogStartupTime("App Constructor tamamlandı");

        // Background thread'de Yield + Delay ile bekleyip WindowHelper'ları MainThread'de initialize et.
        _ = Task.Run(async () =>
        {
            await Task.Yield();
            // After a 3000 ms wait off the UI thread, both helpers are initialised on the main
            // thread; OnStart also initialises them at once, so they can get two Initialize calls.
            await Task.Delay(3000);
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                WindowHelper.Initialize();
                Services.WindowHelper.Initialize();
            });
        });
    }

    /// <summary>
    /// Apply preferred language to app resources.
    /// </summary>
    private static void ApplyPreferredLanguage()
    {
        try
        {
            // Reads the current culture name through null-conditionals, so a null Instance or
            // Culture yields true instead of throwing; the result is discarded and any exception
            // is swallowed.
            _ = string.IsNullOrWhiteSpace(LocalizationService.Instance?.Culture?.Name);
        }
        catch
        {
        }
    }

    protected override async void OnStart()
    {
        LogStartupTime("App OnStart başladı");
        // Background thread'den çağrıldığında exception oluşabilir, bu yüzden MainThread'den çağırıyoruz.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            LogStartupTime("WindowHelper Initialize başlıyor");
            WindowHelper.Initialize();
            Services.WindowHelper.Initialize();
            LogStartupTime("WindowHelper Initialize tamamlandı");
        });

        _screenAwakeService?.RequestAwake();

        // Stored crash reports are sent in the background, only when an IErrorReporter is
        // registered; exceptions are caught so startup is never interrupted.
        _ = Task.Run(async () =>
        {
            try
            {
                if (ServiceHelper.GetService<IErrorReporter>() != null)
                {
                    var crashService = ServiceHelper.GetService<CrashHandlerService>();
                    await crashService.SendStoredCrashesAsync();
                }
            }
            catch
            {
            }
        });

        try
        {
            ApplyPreferredLanguage();

            // Without this guard, each OnStart would add another handler and
            // ApplyPreferredLanguage would run several times per culture change.
            if (!_preferredLanguageHooked)
            {
                _preferredLanguageHooked = true;
                LocalizationService.CultureChanged += (_, _) => ApplyPreferredLanguage();
            }

        }
        catch (Exception)
        {
        }

    }

    protected override void OnSleep()
    {
        // Mirrors OnResume: helpers are cleaned up and the screen may sleep while the app is in
        // the background.
        WindowHelper.Cleanup();
        Services.WindowHelper.Cleanup();
        _screenAwakeService?.AllowSleep();
    }

    protected override void OnResume()
    {
        // Deferred window init: OnSleep'te cleanup yapıldıysa burada yeniden initialize edilir.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            WindowHelper.Initialize();
            Services.WindowHelper.Initialize();
        });

        _screenAwakeService?.RequestAwake();

        // Uyku/arka-plandan dönüşte medya yardımcı servisine haber ver.
        BlazorMediaHelperService.Instance?.OnAppResumed();
    }

    /// <summary>
    /// Window'un handler'ı öldü mü (handler veya MauiContext yok)?
    /// </summary>
    private static bool IsDeadWindow(Microsoft.Maui.Controls.Window? w)
    {
        try
        {
            // A window counts as dead when it has no handler or its handler has no MauiContext; an
            // exception while checking also counts as dead.
            return w?.Handler == null || w.Handler.MauiContext == null;
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// Ölü window'u Page'inden ayırır (Page=null). Canlı window'lara ve Page'i olmayanlara dokunmaz.
    /// Ayırma yapıldıysa true döner.
    /// </summary>
    private static bool TryDetachDeadWindow(Microsoft.Maui.Controls.Window? w, string kaynak)
    {
        try
        {
            // The checks run in order: null, alive or page-less windows all return false, so only
            // a dead window that still holds a Page gets changed.
            if (w is null)
            {
                return false;
            }
            if (!IsDeadWindow(w))
            {
                System.Diagnostics.Trace.WriteLine($"[WINRECREATE] {kaynak} CANLI — dokunulmuyor");
                return false;
            }
            // The page type name is taken before the null check so the log line can show it.
            var pageTipi = w.Page?.GetType().Name ?? "null";
            if (w.Page is null)
            {
                return false;
            }
            System.Diagnostics.Trace.WriteLine($"[WINRECREATE] Ölü window bulundu ({kaynak}, Page={pageTipi}) — ayrılıyor, HandlerChanged aboneliği kalkıyor");
            try
            {
                // Breadcrumb failures are ignored so telemetry never stops the detach.
                Sentry.SentrySdk.AddBreadcrumb($"Ölü window ayrıldı ({kaynak}, Page={pageTipi})", "winrecreate");
            }
            catch
            {
            }
            // Clearing Page releases the page from the dead window so the same page can be
            // attached to a new one.
            w.Page = null;
            return true;
        }
        catch (Exception ex)
        {
            // Ölçüm kodu core flow'u kesmesin.
            System.Diagnostics.Trace.WriteLine($"[WINRECREATE] Ayırma atladı ({kaynak}): {ex.GetType().Name} {ex.Message}");
            // Any failure returns false, so callers treat the window as not detached.
            return false;
        }
    }

    private static void DetachDeadWindows()
    {
        // Önce son oluşturulan window'u kontrol et.
        if (TryDetachDeadWindow(_previousWindow, "_previousWindow"))
        {
            _previousWindow = null;
        }

        // Ardından Application.Windows koleksiyonundaki window'ları tara.
        try
        {
            var windows = Microsoft.Maui.Controls.Application.Current?.Windows;
            if (windows is null)
            {
                return;
            }
            // A snapshot is enumerated so changes to the collection during the loop cannot break
            // it; `_previousWindow` may show up here too, but its Page is already null, so it
            // returns false.
            foreach (var w in windows.ToList())
            {
                TryDetachDeadWindow(w, "Windows koleksiyonu");
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"[WINRECREATE] Koleksiyon taraması atladı: {ex.GetType().Name} {ex.Message}");
        }
    }

    /// <summary>
    /// Counts every CreateWindow call in the process, including the first, so a value above 1 means
    /// the window is being re-created.
    /// </summary>
    static int _createWindowCount;
    static Window? _previousWindow;

    protected override Window CreateWindow(IActivationState? activationState)
    {
        LogStartupTime("CreateWindow başladı");
        // AuthShell'i ServiceHelper üzerinden al.
        LogStartupTime("CreateWindow: AuthShell resolve başlıyor");
        // If the resolved shell already has a handler, such as when the container returns the
        // instance used by an earlier window, it is disconnected below before being given to a new
        // Window.
        var authShell = ServiceHelper.GetService<AuthShell>();
        _createWindowCount++;
        // Example: a dead previous window hosting AuthShell is described as "VAR(Page=AuthShell,
        // ölü=True)"; with no previous window the text is "yok".
        var prevDesc = _previousWindow != null
            ? $"VAR(Page={_previousWindow.Page?.GetType().Name ?? "null"}, ölü={IsDeadWindow(_previousWindow)})"
            : "yok";
        // The window count shows -1 when Current or its Windows collection is null.
        System.Diagnostics.Trace.WriteLine(
            $"[WINRECREATE] CreateWindow #{_createWindowCount} shell=#{authShell.GetHashCode()} " +
            $"shellHandler={(authShell.Handler != null ? "VAR" : "null")} " +
            $"windows={Microsoft.Maui.Controls.Application.Current?.Windows?.Count ?? -1} " +
            $"prevWindow={prevDesc}");
        try
        {
            Sentry.SentrySdk.AddBreadcrumb(
                $"CreateWindow #{_createWindowCount} shellHandler={(authShell.Handler != null ? "VAR" : "null")} " +
                $"windows={Microsoft.Maui.Controls.Application.Current?.Windows?.Count ?? -1} " +
                $"prevWindow={prevDesc}",
                "winrecreate");
            // The tag is set only on re-creation, for example "3" on the third call, so first
            // launches carry no tag.
            if (_createWindowCount > 1)
            {
                Sentry.SentrySdk.ConfigureScope(s => s.SetTag("activity_recreation", _createWindowCount.ToString()));
            }
        }
        catch
        {
        }
        // Önceki run kalıntısı ölü window'ları ayır.
        DetachDeadWindows();

        // Shell'in eski handler'ı varsa ayır; yeni Window'a eklenebilmesi için.
        if (authShell.Handler != null)
        {
            try
            {
                // DisconnectHandler throw edebiliyor; hata loglanıp akış devam ediyor.
                authShell.Handler?.DisconnectHandler();
            }
            catch (Exception disEx)
            {
                System.Diagnostics.Trace.WriteLine($"[WINRECREATE] DisconnectHandler atladı: {disEx.GetType().Name} {disEx.Message}");
            }
        }
        // Page'i Window constructor'ına ver.
        var newWindow = new Microsoft.Maui.Controls.Window(authShell);
        // Kept for the next CreateWindow call, which checks it first for a dead handler.
        _previousWindow = newWindow;

        // İlk window hariç: platform handler bağlandığında bir kez OnWindowRecreated çağır.
        if (_createWindowCount > 1)
        {
            // Declared null first so the lambda can refer to itself and unsubscribe, which makes
            // it run only once.
            EventHandler? onCreated = null;
            onCreated = (s, e) =>
            {
                newWindow.Created -= onCreated;
                System.Diagnostics.Trace.WriteLine($"[WINRECREATE] window.Created — windows={Microsoft.Maui.Controls.Application.Current?.Windows?.Count ?? -1} mauiContext={(newWindow.Handler?.MauiContext != null ? "VAR" : "null")} → OnWindowRecreated");
                ((ServiceHelper.GetService<ISecureNavigationService>() as SecureNavigationService))?.OnWindowRecreated();
            };
            newWindow.Created += onCreated;
        }

        LogStartupTime("CreateWindow: AuthShell resolve tamamlandı");

        newWindow.SizeChanged += OnWindowSizeChanged;

        // Window kapanırken
        newWindow.Destroying += (s, e) =>
        {
            // Event handler'ı kaldır
            if (s is Window w)
            {
                w.SizeChanged -= OnWindowSizeChanged;
            }

            // MAUI service provider'ı dispose et (sadece Windows)
            if (OperatingSystem.IsWindows() && Handler?.MauiContext?.Services is IDisposable mauiServices)
            {
                mauiServices.Dispose();
            }
        };

        newWindow.Activated += (s, e) =>
        {
        };

        return newWindow;
    }

    // Window boyutu değiştiğinde
    private void OnWindowSizeChanged(object? sender, EventArgs e)
    {
        var window = sender as Window;
        if (window is not null)
        {
            var width = window.Width;

            var height = window.Height;
        }
    }

    /// <summary>
    /// Settings butonuna tıklandığında
    /// </summary>
    private void OnSettingsTapped(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// PIN kod paneli kapatma butonuna tıklandığında
    /// </summary>
    private void OnCloseButtonClicked(object sender, EventArgs e)
    {
        // Precondition: Current.Resources must contain an OverlayState under "OverlayState";
        // otherwise the cast gives null and the next call throws.
        var overlayState = Current.Resources["OverlayState"] as OverlayState;
        overlayState.ClosePinCodePanel();
    }

    /// <summary>
    /// PIN kod giriş tamamlandığında
    /// </summary>
    private void OnLoginButtonClicked(object sender, EventArgs e)
    {
        // The login button and PIN completion both go through the same ValidatePinCode call.
        var overlayState = Current.Resources["OverlayState"] as OverlayState;
        overlayState.ValidatePinCode();
    }

    /// <summary>
    /// PIN kod giriş tamamlandığında
    /// </summary>
    private void OnPinCodeCompleted(object sender, EventArgs e)
    {
        var overlayState = Current.Resources["OverlayState"] as OverlayState;
        overlayState.ValidatePinCode();
    }

    /// <summary>
    /// Pin Toast yüklendiğinde
    /// </summary>
    private void OnPinToastLoaded(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Herhangi bir sayfa appear olduğunda: ekranı uyanık tut, ilk seferde sürüm kontrolü yap.
    /// </summary>
    void OnAnyPageAppearing(object sender, Page e)
    {
        // Every page appearance renews the keep-awake request, not just the first.
        _screenAwakeService?.RequestAwake();

        if (check)
        {
            // The flag is cleared before VersionCheck, so the check is not retried on later pages
            // even if it throws.
            check = false;
            _applicationInformationService.VersionCheck();
            if (_applicationInformationService.VersionUpdated)
            {
                // A desktop shortcut is attempted only when the version check reports that the app
                // was updated.
                PhotoBoothServiceExtension.TryCreateDesktopShortcut();
            }
            if (_applicationInformationService.ShowChangeLog)
            {
                ShowChangeLog();
            }
        }
    }

    void ShowChangeLog()
    {
    }

    void OnGlobalDialogOverlayLoaded(object sender, EventArgs e)
    {
    }

    void ConfigureHandlers()
    {
    }
}
