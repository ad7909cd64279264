/*
 * Runs the Meta attribution chain in the background. Start claims a flag and launches RunAsync,
 * which creates the SDK, asks for tracking consent until a decision comes or time runs out, and
 * initializes the SDK. It then installs the login hook, flushes queued URLs and events, and
 * applies the user email. Sign-up and trial events wait in _pending until the SDK reports
 * initialized, so events raised earlier are kept. The int fields are flags switched with
 * Interlocked.Exchange, and every failing path clears _started so that a later Start can rerun the
 * chain.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Services;

/// <summary>
/// Meta atıf zinciri.
/// </summary>
public static class MetaAttribution
{
    /// <summary>
    /// ATT kararı için tavan.
    /// </summary>
    private static readonly TimeSpan AttDecisionTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// ATT kararı gelmediğinde yeniden deneme aralığı.
    /// </summary>
    private static readonly TimeSpan AttRetryInterval = TimeSpan.FromSeconds(2);

    /// <summary>Meta sinyal olayları — kuyruklanır; SDK hazır olunca gönderilir.</summary>
    private static readonly ConcurrentQueue<string> _pending = new();

    /// <summary>Meta URL'leri — kuyruklanır; SDK hazır olunca işlenir.</summary>
    private static readonly ConcurrentQueue<string> _pendingUrls = new();

    /// <summary>
    /// 1 while a chain is running or has finished; 0 lets Start launch RunAsync again.
    /// </summary>
    private static int _started;
    /// <summary>
    /// Keeps EnsureTrackingConsent to one retry task at a time.
    /// </summary>
    private static int _consentRetryRunning;
    /// <summary>
    /// This flag and the next are set once and never cleared, so their handlers are attached at
    /// most once per process even when the chain reruns.
    /// </summary>
    private static int _loginHookInstalled;
    private static int _signalHooksInstalled;
    /// <summary>
    /// Written by RunAsync; readers copy it to a local first so that the check and the use see the
    /// same instance.
    /// </summary>
    private static IMetaSdk? _sdk;

    /// <summary>
    /// Set only at the end of a full chain and never reset.
    /// </summary>
    public static bool HasRun { get; private set; }

    /// <summary>
    /// SDK zincirini (ATT → initialize) arka planda başlatır. Zincir başarısız
    /// olursa durum sıfırlanır, sonraki çağrı yeniden deneyebilir.
    /// </summary>
    public static void Start()
    {
        // Exchange returns the old value, so only the first caller of a round sees 0; concurrent
        // callers return at once.
        if (Interlocked.Exchange(ref _started, 1) != 0)
            return;

        _ = Task.Run(RunAsync);
    }

    /// <summary>
    /// RevenueCat atıfını yeniden uygular.
    /// </summary>
    public static Task ReapplyAsync() => ApplyRevenueCatAttributionAsync();

    /// <summary>
    /// SDK başlatılmış ama ATT kararı henüz verilmemişse izni yeniden ister.
    /// </summary>
    public static void EnsureTrackingConsent()
    {
        var sdk = _sdk;
        // Acts only when the SDK is initialized, consent is still undecided and the platform
        // allows asking.
        if (sdk is null || !sdk.IsInitialized || sdk.IsTrackingDecided || !sdk.CanRequestTracking)
            return;

        if (Interlocked.Exchange(ref _consentRetryRunning, 1) != 0)
            return;

        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(1000).ConfigureAwait(false);
                // Bounded by the 30-second AttDecisionTimeout; when it elapses, WaitAsync throws a
                // TimeoutException, which is caught below without logging.
                await sdk.RequestTrackingAsync().WaitAsync(AttDecisionTimeout).ConfigureAwait(false);

                // The email depends on IsTrackingAuthorized, so it is reapplied only once a
                // decision exists.
                if (sdk.IsTrackingDecided)
                {
                    ApplyUserEmail();
                    await ApplyRevenueCatAttributionAsync().ConfigureAwait(false);
                }
            }
            catch (TimeoutException)
            {
                // istek sessiz kaldı; bir sonraki tetikleyici yeniden dener.
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Meta] ATT retry failed: {ex.GetType().Name}");
            }
            finally
            {
                Interlocked.Exchange(ref _consentRetryRunning, 0);
            }
        });
    }

    private static async Task RunAsync()
    {
        try
        {
            // CreateSdk returns a NoOpMetaSdk, whose IsConfigured is false, so with it the chain
            // takes the unconfigured path.
            _sdk = CreateSdk();

            var configured = _sdk.IsConfigured;
            // Hooks are installed before the consent wait, so sign-up and trial events raised
            // during that wait are queued.
            if (configured)
                InstallSignalHooks();

            if (!configured)
                await _sdk.InitializeAsync().ConfigureAwait(false);

            if (_sdk.CanRequestTracking)
            {
                await RequestTrackingUntilDecidedAsync(_sdk).ConfigureAwait(false);
            }
            else
            {
                Trace.WriteLine("[Meta] ATT istemi ATLANDI — Info.plist'te NSUserTrackingUsageDescription YOK. Gizlilik etiketi 'takip' diyorsa App Review 5.1.2(i) ile reddedilir.");
            }

            if (!configured)
            {
                // The unconfigured path ends here with _started cleared and HasRun still false, so
                // each later Start repeats the chain.
                Interlocked.Exchange(ref _started, 0);
                return;
            }

            // A configured SDK initializes only after the consent step, whether a decision came or
            // the wait ran out.
            await _sdk.InitializeAsync().ConfigureAwait(false);

            if (!_sdk.IsInitialized)
            {
                // If initialization did not take, the flag is cleared for a retry, and queued
                // events stay in _pending.
                Interlocked.Exchange(ref _started, 0);
                return;
            }

            // The drain steps return early unless IsInitialized is true, so they run only now; the
            // email is set before queued events are logged, the same order that Track uses.
            InstallLoginHook();
            DrainPendingUrls();
            ApplyUserEmail();
            DrainPending();

            await ApplyRevenueCatAttributionAsync().ConfigureAwait(false);

            HasRun = true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[Meta] attribution chain failed: {ex.GetType().Name}");
            // Hooks installed before the failure stay installed.
            Interlocked.Exchange(ref _started, 0);
        }
    }

    /// <summary>
    /// ATT kararı gelene kadar tavana kadar yeniden ister; tavan dolarsa SDK
    /// izinsiz başlatılır.
    /// </summary>
    private static async Task RequestTrackingUntilDecidedAsync(IMetaSdk sdk)
    {
        // All attempts share one 30-second deadline. For example, if the first request returns
        // undecided after 3 s, the loop waits 2 s and retries with about 25 s left. A request
        // still unfinished at the deadline makes WaitAsync throw, which ends the loop.
        var deadline = DateTime.UtcNow + AttDecisionTimeout;
        var attempt = 0;
        while (true)
        {
            attempt++;
            var remaining = deadline - DateTime.UtcNow;
            if (remaining <= TimeSpan.Zero)
                break;

            try
            {
                await sdk.RequestTrackingAsync().WaitAsync(remaining).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                // Timing out is not an error: the method logs and returns normally, and RunAsync
                // carries on without a decision.
                break;
            }

            if (sdk.IsTrackingDecided)
            {
                if (attempt > 1)
                    Trace.WriteLine($"[Meta] ATT kararı {attempt}. denemede geldi.");
                return;
            }

            await Task.Delay(AttRetryInterval).ConfigureAwait(false);
        }

        Trace.WriteLine("[Meta] ATT kararı tavan dolana kadar gelmedi — SDK izinsiz başlatılıyor, fb_mobile_activate_app IDFA'sız gidecek.");
    }

    private static IMetaSdk CreateSdk()
    {
        return new NoOpMetaSdk();
    }

    /// <summary>
    /// Kayıt ve deneme başlangıcı olaylarını Meta'ya kuyruklar.
    /// </summary>
    private static void InstallSignalHooks()
    {
        if (Interlocked.Exchange(ref _signalHooksInstalled, 1) != 0)
            return;

        try
        {
            var host = AdAttributionRuntime.GetService<IAttributionHost>();
            // Without a host, the flag stays set, so no hooks are attached in this process.
            if (host is null)
                return;

            // Track queues the event first, so it is kept even while the SDK is not ready.
            host.NewUserSignedUp += () => Track("fb_mobile_complete_registration");
            host.NewUserTrialStarted += () => Track("StartTrial");
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[Meta] signal hook install failed: {ex.GetType().Name}");
        }
    }

    private static void Track(string eventName)
    {
        _pending.Enqueue(eventName);
        Trace.WriteLine($"[Meta] olay kuyrukta: {eventName}");

        var sdk = _sdk;
        if (sdk is not null && sdk.IsInitialized)
        {
            ApplyUserEmail();
            DrainPending();
        }
    }

    private static void DrainPending()
    {
        var sdk = _sdk;
        if (sdk is null || !sdk.IsInitialized)
            return;

        var n = 0;
        // Empties the concurrent queue; an event enqueued on another thread meanwhile goes out in
        // this pass or the next.
        while (_pending.TryDequeue(out var eventName))
        {
            sdk.LogEvent(eventName);
            n++;
        }

        if (n > 0)
            Trace.WriteLine($"[Meta] bekleyen {n} olay gönderildi");
    }

    internal static void HandleOpenUrl(string url)
    {
    }

    private static void DrainPendingUrls()
    {
        var sdk = _sdk;
        if (sdk is null || !sdk.IsInitialized)
            return;

        while (_pendingUrls.TryDequeue(out var url))
            sdk.OpenUrl(url);
    }

    private static void ApplyUserEmail()
    {
        try
        {
            var sdk = _sdk;
            if (sdk is null || !sdk.IsInitialized)
                return;

            var host = AdAttributionRuntime.GetService<IAttributionHost>();
            var email = host?.CurrentUserEmail;

            // e-posta yalnızca takip izni varken gönderilir
            if (string.IsNullOrWhiteSpace(email))
            {
                // Passing null clears any email set earlier, for example after logout.
                sdk.SetUserEmail(null);
                Trace.WriteLine("[Meta] e-posta temizlendi (giriş yok)");
            }
            else if (!sdk.IsTrackingAuthorized)
            {
                sdk.SetUserEmail(null);
                Trace.WriteLine("[Meta] e-posta temizlendi (takip izni yok)");
            }
            else
            {
                // Trimmed and lowercased, for example " Name@Host " becomes "name@host".
                sdk.SetUserEmail(email.Trim().ToLowerInvariant());
                Trace.WriteLine("[Meta] e-posta verildi");
            }

        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[Meta] e-posta eşleştirmesi failed: {ex.GetType().Name}");
        }
    }

    /// <summary>Log-güvenli URL (şema+host).</summary>
    internal static string DescribeUrl(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return "(geçersiz link)";
        return $"{uri.Scheme}://{uri.Host}";
    }

    /// <summary>
    /// Giriş durumu değişince e-postayı yeniden uygular; girişte RevenueCat
    /// kimliği hazır olana kadar (en çok 2 dk) bekleyip atıfı yeniden uygular.
    /// </summary>
    private static void InstallLoginHook()
    {
        if (Interlocked.Exchange(ref _loginHookInstalled, 1) != 0)
            return;

        try
        {
            var authRo = AdAttributionRuntime.GetService<IAuthReadOnly>();
            if (authRo is null)
                return;

            authRo.LoginStatusChanged += (_, loggedIn) =>
            {
                // Runs on both login and logout; after logout the email comes back empty and is
                // cleared.
                ApplyUserEmail();
                if (loggedIn)
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            var rc = AdAttributionRuntime.GetService<IAttributionHost>();
                            if (rc is not null)
                                await WaitAsync(
                                    () => !rc.IsRevenueCatLoginPending && rc.RevenueCatAppUserId is not null,
                                    TimeSpan.FromMinutes(2)).ConfigureAwait(false);

                            await ApplyRevenueCatAttributionAsync().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine($"[Meta] post-login reapply failed: {ex.GetType().Name}");
                        }
                    });
            };
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[Meta] login hook install failed: {ex.GetType().Name}");
        }
    }

    private static async Task ApplyRevenueCatAttributionAsync()
    {
        // Meta için no-op
        await Task.CompletedTask;
    }

    /// <summary>
    /// Returns true as soon as the condition holds. After the deadline it checks once more, so a
    /// condition that became true during the last delay still counts.
    /// </summary>
    private static async Task<bool> WaitAsync(Func<bool> condition, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            if (condition())
                return true;

            await Task.Delay(500).ConfigureAwait(false);
        }

        return condition();
    }
}
