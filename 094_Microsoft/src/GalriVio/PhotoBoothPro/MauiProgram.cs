using System.Runtime.CompilerServices;
using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AppInformationLibrary.Diagnostics;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SketchVideoLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Services;
#if WINDOWS
using GalriVio.Client.AuthLibrary.UI.MAUI.Handlers;
#endif
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.EmailServiceLibrary.Services;
using GalriVio.Client.FirebaseLibrary.UI.MAUI.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Extensions;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.JSInterop;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Sentry;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Reflection;

namespace GalriVio.PhotoBoothPro;

/// <summary>
/// WebView tarafindaki dokunma korumasi istatistiklerini telemetriye iletir.
/// </summary>
public static class TouchGuardBridge
{
    /// <summary>
    /// Dokunma, takili pointer ve sentetik click sayilarini telemetriye yazar.
    /// </summary>
    [JSInvokable]
    public static void ReportTouchGuardStats(int taps, int stuckPointers, int synthClicks)
    {
        // This is called from the web page. Every failure is swallowed, so a report never makes
        // the page call fail.
        try
        {
            GalriVio.Client.CommonLibrary.Helpers.ServiceHelper
                .GetService<GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry>()
                ?.Log("touch_guard_stats",
                    ("taps", taps),
                    ("stuck_pointers", stuckPointers),
                    ("synth_clicks", synthClicks));
        }
        catch { /* telemetry hatasi kioskta sessiz */ }
    }
}

public static class MauiProgram
{
    const string SentryDsn =
        "https://examplePublicKey@o0.ingest.sentry.example/0";

    /// <summary>
    /// The log sink, the pending wipe, the WebView2 argument and the exception tracer are all set
    /// up before the builder exists. Anything that uses ServiceHelper runs only after the build. An
    /// escaping exception is printed and rethrown.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        // CreateMauiApp icin en uste yakalama + stdout dump.
        try
        {
            // Cihazda release log etkinse sink'i hemen kur.
            if (DebugFileSink.IsReleaseLogEnabledOnDevice())
                DebugFileSink.Install();

            StartupTimer.Log("CreateMauiApp basladi");
            Trace.WriteLine($"[RUNTIME] IsDynamicCodeSupported={RuntimeFeature.IsDynamicCodeSupported} IsDynamicCodeCompiled={RuntimeFeature.IsDynamicCodeCompiled}");

            // Bekleyen yerel veri silme islemini uygula.
            LocalDataWipe.RunPendingWipe();

            // Settings/logout'tan yeniden baslatma: tek-ornek kilidini birakip AppInstance.Restart ile yeniden baslat.
            LocalDataWipe.RestartHandler = () =>
            {
                // The lock is released before Restart so the new instance can take it. Every path
                // where this process survives takes the lock back.
                GalriVio.PhotoBoothPro.WinUI.App.ReleaseSingleInstanceLock();
                try
                {
                    Microsoft.Windows.AppLifecycle.AppInstance.Restart(string.Empty);
                }
                catch
                {
                    GalriVio.PhotoBoothPro.WinUI.App.ReacquireSingleInstanceLock();
                    throw;
                }
                GalriVio.PhotoBoothPro.WinUI.App.ReacquireSingleInstanceLock();
                throw new InvalidOperationException("AppInstance.Restart süreci sonlandırmadı");
            };

            // WebView2 default profile'a autoplay policy; <video> tag autoplay+muted welcome video
            // gesturesiz otomatik oynatabilsin.
            const string kioskAutoplayArg = "--autoplay-policy=no-user-gesture-required";
            // An existing value is left untouched, so an argument list already set in the
            // environment wins and autoplay is not added. This must run before any WebView2 is
            // created.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS")))
                Environment.SetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS", kioskAutoplayArg);

            // Blazor / .NET unhandled exception'lari
            InstallBlazorExceptionTracer();

            // The tracer is already installed at this point, so exceptions thrown during host
            // construction are counted.
            var builder = MauiApp.CreateBuilder();
            StartupTimer.Log("MauiAppBuilder olusturuldu");

            // Sentry crash raporlama
            builder.UseGalriVioSentry(SentryDsn, componentName: "GalriVio.PhotoBoothPro");
            StartupTimer.Log("UseSentry tamamlandi");

            builder.Services.Configure<FirebaseSetupOptions>(o =>
            {
                o.PushNotifications = true;
                o.AndroidNotificationChannelId = "ak_default_channel";
            });
            builder.ConfigureLifecycleEvents(events =>
            {
            });

            builder.Services.AddAdAttribution();

            builder.Services.AddMauiBlazorWebView();
            StartupTimer.Log("AddMauiBlazorWebView tamamlandi");

            builder.ConfigureMauiHandlers(handlers =>
            {
#if WINDOWS
                handlers.AddHandler<BlazorWebView, SafeBlazorWebViewHandler>();
                // This is a delegate rather than a value, so the handler always reads the live
                // error count.
                SafeBlazorWebViewHandler.DiagnosticErrorCount = () => BlazorErrorCount;
#endif
            });
            StartupTimer.Log("ConfigureMauiHandlers tamamlandi");

            builder.Services.AddSketchVideoUi();

            // This call also builds the app. ServiceHelper, and everything resolved through it
            // below, works only after the initialization that follows.
            var app = builder.AddPhotoBoothServices();
            StartupTimer.Log("AddPhotoBoothServices tamamlandi (Build dahil)");

            // Servislere statik erisim icin ServiceHelper'i baslat.
            ServiceHelper.Initialize(app.Services);
            StartupTimer.Log("ServiceHelper.Initialize tamamlandi");

            // Sketch video servisini erken baslat.
            app.Services.StartSketchVideo();

            // Capture akisi takilirsa uygulamayi yeniden baslatan watchdog.
            Func<long> captureWedgedMs = () => CaptureWedgeSignal.WedgedForMs;
            // The wedge duration is passed as a delegate, so each read gets the current
            // milliseconds rather than a value fixed at install.
            AppWedgeWatchdog.Install(captureWedgedMs, new AppWedgeWatchdogOptions
            {
                // Yeniden baslatmadan once kiosk otomatik baslatma servisine haber ver.
                OnBeforeRestart = KioskAutoStartService.SignalWedgeRestart,
            });

            // Sentry kullanici baglamini oturum durumuna bagla.
            WireSentryUser();

            // PhotoBoothSettings'i acilista olustur.
            try { ServiceHelper.GetService<PhotoBoothSettings>(); }
            catch (Exception) { }
            StartupTimer.Log("PhotoBoothSettings eager-init tamamlandi");

            // Remote control and AI template auto-add each have their own try. If one fails to
            // start, the other still starts and the telemetry wiring after them still runs.
            try
            {
                GalriVio.Client.RemoteControlLibrary.UI.MAUI.Extensions.RemoteControlUiExtensions.StartRemoteControl(app.Services);
            }
            catch (Exception remEx)
            {
                System.Diagnostics.Trace.WriteLine("[REMOTE] start error: " + remEx.GetType().Name + " " + remEx.Message);
            }

            // AI efekt sablonlarinin otomatik eklenmesini baslat.
            try
            {
                GalriVio.Client.AiEffectLibrary.Services.AiEffectTemplateAutoAdd.Start(app.Services);
            }
            catch (Exception aiAddEx)
            {
                System.Diagnostics.Trace.WriteLine("[AIEFFAUTO] start error: " + aiAddEx.GetType().Name + " " + aiAddEx.Message);
            }

            // Cihaz edinim kaynagini acilista bir kez cozumle (fire-and-forget).
            try
            {
                // The task isn't awaited. The try only catches what is thrown before the method
                // returns, and a later fault stays in the discarded task.
                ServiceHelper.GetService<GalriVio.Client.AuthLibrary.Interfaces.IAcquisitionResolverService>()?.EnsureResolvedAsync();
            }
            catch { }
            StartupTimer.Log("Acquisition resolver kick tamamlandi");

            WirePrintTelemetry();
            StartupTimer.Log("WirePrintTelemetry tamamlandi");

            WireGoProTelemetry();
            StartupTimer.Log("WireGoProTelemetry tamamlandi");

            WireSharingTelemetry();
            StartupTimer.Log("WireSharingTelemetry tamamlandi");

            WireAuthTelemetry();
            StartupTimer.Log("WireAuthTelemetry tamamlandi — CreateMauiApp BITTI (bundan sonrasi MAUI/App yasam dongusu)");

            return app;
        }
        catch (Exception ex)
        {
            // This is written to Console rather than Trace so it appears even when no sink is
            // installed. It is rethrown so startup still fails.
            Console.WriteLine($"[MAUI_FATAL] CreateMauiApp EXCEPTION: {ex}");
            throw;
        }
    }

    private static void WirePrintTelemetry()
    {
        // Yazici telemetri dinleyicisini olustur
        try { ServiceHelper.GetService<PrintTelemetryListener>(); }
        catch (Exception) { }

        // Donanim telemetrisini olustur
        try { ServiceHelper.GetService<DeviceHardwareTelemetry>(); }
        catch (Exception) { }
    }

    private static void WireGoProTelemetry()
    {
        try
        {
            var telemetry = ServiceHelper.GetService<IAppTelemetry>();
            if (telemetry == null) return;

            GoProTelemetry.Sink = (name, attributes) => telemetry.Log(name, attributes);

            CaptureTelemetry.Sink = (name, attributes) => telemetry.Log(name, attributes);

            // Sentry structured logger'i ve SDK kuyrugunu bosalt.
            CaptureTelemetry.Flush = timeout =>
            {
                try
                {
                    // Flush is looked up by reflection as a parameterless instance method, public
                    // or not. If the logger is null or has no such method, nothing happens, and
                    // the SDK flush below still runs in its own try.
                    var loggerObject = (object?)SentrySdk.Logger;
                    loggerObject?.GetType()
                        .GetMethod("Flush",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                            null, Type.EmptyTypes, null)
                        ?.Invoke(loggerObject, null);
                }
                catch { }
                try
                {
                    SentrySdk.Flush(timeout);
                }
                catch { }
            };
        }
        catch (Exception) { }
    }

    private static void WireSharingTelemetry()
    {
        try
        {
            var telemetry = ServiceHelper.GetService<IAppTelemetry>();
            if (telemetry == null) return;

            EmailTelemetry.Sink = (name, attributes) => telemetry.Log(name, attributes);

            ImageSyncTelemetry.Sink = (name, attributes) => telemetry.Log(name, attributes);
        }
        catch (Exception) { }
    }

    private static void WireAuthTelemetry()
    {
        try
        {
            var telemetry = ServiceHelper.GetService<IAppTelemetry>();
            if (telemetry == null) return;

            GalriVio.Client.AuthLibrary.Services.AuthTelemetry.Sink = (name, attributes) =>
            {
                // resultMessage attribute'u telemetriye gitmeden once TelemetryScrub ile temizlenir.
                for (int i = 0; i < attributes.Length; i++)
                {
                    // Only string values under the exact key resultMessage are scrubbed. The
                    // replacement is written into the caller's array, so the caller sees the
                    // scrubbed value too.
                    if (attributes[i].Item1 == "resultMessage" && attributes[i].Item2 is string s)
                        attributes[i] = (attributes[i].Item1, TelemetryScrub.Scrub(s));
                }
                telemetry.Log(name, attributes);
            };
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Sentry kullanici baglamini oturum durumuna gore gunceller.
    /// </summary>
    private static void WireSentryUser()
    {
        try
        {
            var auth = ServiceHelper.GetService<IAuthService>();
            if (auth == null) return;
            var account = ServiceHelper.GetService<IAccountInfoManager>();

            void Apply(bool loggedIn)
            {
                try
                {
                    var info = account?.Current;
                    // The user is set only when logged in with a non-empty UserId, and any other
                    // state clears it. The trim means a name "A" with an empty surname gives "A",
                    // not "A ".
                    if (loggedIn && info != null && !string.IsNullOrEmpty(info.UserId))
                        SentrySdk.ConfigureScope(scope => scope.User = new SentryUser
                        {
                            Id = info.UserId,
                            Email = info.Email,
                            Username = $"{info.Name} {info.Surname}".Trim()
                        });
                    else
                        SentrySdk.ConfigureScope(scope => scope.User = null);
                }
                catch { }
            }

            Apply(auth.IsLoggedin);
            // The current state is applied once above, then again on every change. This
            // subscription is not removed anywhere in this class.
            auth.LoginStatusChanged += (_, loggedIn) => Apply(loggedIn);
        }
        catch { }
    }

    internal static int BlazorErrorCount => Volatile.Read(ref _blazorErrCount);

    // Blazor renderer exception dedupe: ayni tip+mesaj+top-frame sadece ilk kez islenir.
    private static readonly object _seenBlazorLock = new();
    /// <summary>
    /// The set holds one key per distinct error and is not cleared here, so it grows with each new
    /// type, message and top frame.
    /// </summary>
    private static readonly HashSet<string> _seenBlazorErrors = [];
    private static int _blazorTracerInstalled;
    private static int _blazorErrCount;

    /// <summary>
    /// Interlocked.Exchange makes repeat or concurrent calls return early. Adding the handlers
    /// twice would double every count.
    /// </summary>
    private static void InstallBlazorExceptionTracer()
    {
        // Birden cok kez install edilmesin
        if (Interlocked.Exchange(ref _blazorTracerInstalled, 1) == 1) return;

        // First-chance events fire for every throw, including ones caught later, so handled
        // exceptions are counted too. This runs inside each throw and must stay cheap.
        AppDomain.CurrentDomain.FirstChanceException += (_, e) =>
        {
            // Yalnız Blazor kaynakli InvalidOperationException'lar.
            if (e.Exception is not InvalidOperationException ioe) return;

            var src = ioe.Source ?? string.Empty;
            var trace = ioe.StackTrace ?? string.Empty;
            bool isBlazor =
                src.Contains("Microsoft.AspNetCore.Components") ||
                trace.Contains("Microsoft.AspNetCore.Components");
            if (!isBlazor) return;

            var count = Interlocked.Increment(ref _blazorErrCount);

            // Dedupe — ayni (exception type + message + top-frame) sadece ilk kez islenir.
            var topLine = trace.Split('\n').FirstOrDefault()?.Trim() ?? string.Empty;
            // Counting happens before this dedupe, so BlazorErrorCount includes repeats. An
            // example key is InvalidOperationException|<message>|<first stack line>, and any
            // change in message or top frame makes a new key.
            var dedupeKey = ioe.GetType().Name + "|" + ioe.Message + "|" + topLine;
            bool firstOccurrence;
            lock (_seenBlazorLock)
            {
                firstOccurrence = _seenBlazorErrors.Add(dedupeKey);
                if (!firstOccurrence)
                {
                    // The count is global, not per key. Repeats are logged only at counts 2, 3 and
                    // every multiple of 50, with the message cut to 60 characters.
                    if (count <= 3 || count % 50 == 0)
                        Debug.WriteLine($"[BLAZOR_ERR] dedupe skip ({ioe.GetType().Name} {ioe.Message?[..Math.Min(60, ioe.Message?.Length ?? 0)]} streak={count})");
                    return;
                }
            }

            var inner = ioe.InnerException;
            _ = inner;
        };

        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            var aggregate = e.Exception.Flatten();
            int innerCount = 0;
            foreach (var ie in aggregate.InnerExceptions)
            {
                var inner = ie.InnerException;
                var depth = 0;
                while (inner != null && depth < 5)
                {
                    inner = inner.InnerException;
                    depth++;
                }
                innerCount++;
            }
            RecordToCrashlytics(e.Exception);
            e.SetObserved();
        };

        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            if (e.ExceptionObject is Exception ex)
                RecordToCrashlytics(ex);
        };
    }

    private static void RecordToCrashlytics(Exception ex)
    {
    }

    /// <summary>
    /// Uygulama yasam dongusu olayini aktif ekran bilgisiyle telemetriye yazar.
    /// </summary>
    private static void LogAppLifecycle(string eventName)
    {
        try
        {
            var telemetry = ServiceHelper.GetService<GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry>();
            if (telemetry == null) return;
            string screen = "";
            // This is an explicit cast. If the navigation manager isn't that bridge type, the cast
            // throws, the inner catch leaves screen empty, and the event is still logged.
            try { screen = ((GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services.CaptureFlowSessionBridge?)ServiceHelper.GetService<AppNavigationManager>())?.CurrentRoute ?? ""; } catch { }
            telemetry.Log(eventName, ("screen", screen));
        }
        catch { }
    }

}
