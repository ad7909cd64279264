/*
 * Sends analytics calls to a Clarity bridge script running in a WebView, and writes structured
 * logs to Sentry tagged with device, app, user and plan context. Event, Set and Identify only add
 * a named JS call to a bounded queue. Flush drains that queue only after AttachAsync has injected
 * the bridge and stored the runtime, so calls made before that wait in order. A delivery that
 * fails or times out detaches its runtime and puts the call back, so later calls wait for the next
 * attach. Login changes, auth-service events and route changes from an optional notifier become
 * identity updates, events and screen_view logs.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Sentry;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using AppInfoContracts = GalriVio.Client.AppInformationLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    public sealed class AppTelemetry : IAppTelemetry
    {

        /// <summary>
        /// Cap on queued calls. At the cap, Enqueue drops the oldest call before adding the new
        /// one, so the 501st call pushes out the first.
        /// </summary>
        private const int MaxQueue = 500;



        /// <summary>
        /// How long ObserveDeliveryAsync waits for one JS call before it treats the runtime as
        /// dead.
        /// </summary>
        private static readonly TimeSpan DeliveryTimeout = TimeSpan.FromSeconds(10);


        private readonly IAuthReadOnly _auth;
        private readonly IAccountInfoManager _account;
        /// <summary>
        /// Null until AttachAsync finishes evaluating the bridge, and cleared again by detach or by
        /// a failed delivery. Flush and SignalShellSwapAsync copy it into a local once, so a
        /// concurrent clear cannot null it halfway through a call.
        /// </summary>
        private volatile IJSRuntime _js;
        private readonly string _deviceId;
        private readonly string _deviceName;
        private readonly string _appVersion;
        private readonly string _platform;
        /// <summary>
        /// Passed to Identify as the display name. It is the email after login and the device name
        /// or id otherwise. OnLoginStatusChanged writes it and EmitIdentity reads it.
        /// </summary>
        private volatile string _friendlyName;
        /// <summary>
        /// Previous route, reported as "from" in the next screen_view. That value is empty for the
        /// first route.
        /// </summary>
        private string _lastScreen;
        private readonly IServiceProvider _services;
        /// <summary>
        /// Makes HookRouteChangedOnce subscribe at most once, however many times AttachJsRuntime
        /// runs.
        /// </summary>
        private bool _routeHooked;
        private IDeviceLicenseInfoManager _licenseManager;

        /// <summary>
        /// Pending bridge calls, each a JS function name with its argument array, kept in the order
        /// they were made.
        /// </summary>
        private readonly ConcurrentQueue<(string Fn, object[] Args)> _pending = new ConcurrentQueue<(string Fn, object[] Args)>();



        /// <summary>
        /// Resolves the license manager from the service provider on first use and caches it. If
        /// none is registered it stays null and the lookup repeats on every call. Returns null when
        /// any link in the chain is missing or throws.
        /// </summary>
        private string CurrentPlan()
        {
            try
            {
                _licenseManager ??= _services.GetService(typeof(IDeviceLicenseInfoManager)) as IDeviceLicenseInfoManager;
                return _licenseManager?.Current?.LicenseData?.Subscription?.PlanIdentifier;
            }
            catch { return null; }
        }

        /// <summary>
        /// Counts enqueues made while no runtime is attached. It stops counting once the warned
        /// flag is set at NeverAttachedWarnAt.
        /// </summary>
        private int _neverAttachedCount;




        private bool _neverAttachedWarned;
        private const int NeverAttachedWarnAt = 20;



        /// <summary>
        /// Bridge script run through eval on attach. It returns at once if window.clarityEvent
        /// already exists, so repeat attaches are no-ops. The wrappers call window.clarity only
        /// when it is a function and swallow its errors. claritySignalShellSwap stamps
        /// localStorage. The probe logs a console verdict at attach and again after 5 seconds.
        /// Because this is a verbatim string, any double quote inside must be doubled.
        /// </summary>
        private const string ClarityBridgeSource = @"
(function () {
    if (window.clarityEvent) return; // idempotent: her attach'ta yeniden tanımlama
    function safe(fn) {
        try { if (typeof window.clarity === 'function') { fn(window.clarity); } }
        catch (e) { if (window.console) console.warn('[clarity-bridge] call failed', e); }
    }
    window.clarityEvent = function (name) {
        if (!name) return;
        safe(function (c) { c('event', name); });
    };
    window.claritySet = function (key, value) {
        if (!key) return;
        safe(function (c) { c('set', key, value == null ? '' : String(value)); });
    };
    window.clarityIdentify = function (customId, friendlyName) {
        if (!customId) return;
        safe(function (c) { c('identify', customId, null, null, friendlyName || customId); });
    };
    // C# shell swap'tan hemen önce çağırır. Bir sonraki index.html yüklemesi bu damgayı okuyup
    // Clarity oturumunu SÜRDÜRECEK Mİ (shell swap) yoksa yeni mi başlatacak (gerçek açılış) karar verir.
    // window.clarity'den bağımsız — sadece localStorage'a dokunur, safe() gerekmez.
    window.claritySignalShellSwap = function () {
        try { localStorage.setItem('ak_shell_swap', String(Date.now())); }
        catch (e) { if (window.console) console.warn('[clarity-bridge] shell-swap signal failed', e); }
    };
    // TEŞHİS — köprünün SESSİZ ölü hâlini görünür kılar (xoxgame'in önerisi, 2026-09-22).
    // Ürün Clarity tag'ini index.html'e koymayı unutursa bugüne kadar HİÇBİR belirti yoktu:
    // sarmalayıcılar no-op'a düşer, hata çıkmaz, eksiklik ancak günler sonra Clarity panosunda
    // veri görünmeyince anlaşılırdı.
    //
    // ⚠ İKİ AYRI ARIZA VAR ve `typeof window.clarity === 'function'` ikisini AYIRAMAZ:
    //   (a) tag hiç yok            -> window.clarity TANIMSIZ, çağrılar sessizce düşer
    //   (b) tag var, script YÜKLENEMEDİ -> Clarity'nin kendi snippet'i bir KUYRUK SHIM'i
    //       kurar (c[a] = c[a] || function(){ q.push(arguments) }), yani window.clarity
    //       FONKSİYONDUR ve safe() kontrolünden GEÇER; çağrılar sonsuza dek kuyrukta birikir.
    //
    // 🔴 VE BU PROBE'UN İLK HÂLİ (aynı gün, yayımlanmadan önce) TAM DA (b)'Yİ KAÇIRIYORDU.
    // spinwheel, counterreflexgame ve drawingrobot bağımsız olarak ölçtü; ikisi de VARLIK
    // soran, dolayısıyla AYNI GİRDİDE AYNI ŞEKİLDE yanılan iki bacaktı:
    //   · `typeof window.clarity === 'function'` — ürün oturum kapısı için tag'den ÖNCE KENDİ
    //     kuyruk shim'ini kuruyorsa KOŞULSUZ true olur (spinwheel index.html:89, counterreflexgame
    //     aynı desen). O ürünlerde uyarı Clarity tamamen ölü olsa bile HİÇ çıkmazdı.
    //   · `querySelector('script[src*=clarity.ms/tag/]')` — Clarity snippet'i script öğesini
    //     KOŞULSUZ insert ediyor (createElement+insertBefore); indirme BAŞARISIZ olsa da öğe
    //     DOM'da durur. Yani bu bacak 'snippet koştu' der, 'tag İNDİ' DEMEZ.
    //     (Not: bu blok bir C# verbatim string'inin İÇİNDE — düz çift tırnak kullanma,
    //      string'i kapatır; yorumda da geçerli. Bir kez çarpıldı.)
    // Ders (jdoe'nin formülasyonu): ikinci bir kontrol eklemek yetmez, kontrolün ARIZA BİÇİMİ
    // birincisinden FARKLI olmalı. Bu yüzden aşağıdaki üçüncü/dördüncü bacaklar VARLIK değil
    // DAVRANIŞ ölçüyor: ağ isteği gerçekleşti mi, ve Clarity sunucusuyla konuşuldu mu.
    function akClarityProbe(phase) {
        if (!window.console) return;
        var hasFn  = typeof window.clarity === 'function';
        var hasTag = !!document.querySelector('script[src*=""clarity.ms/tag/""]');

        // DAVRANIŞ 1 — ağ: tag için GERÇEKTEN bir kaynak isteği oluştu mu?
        // DOM'daki öğeden bağımsız; counterreflexgame'in önerisi.
        var net = 'bilinmiyor';
        try {
            var ents = performance.getEntriesByType('resource').filter(function (r) {
                return r.name.indexOf('clarity.ms/tag/') >= 0;
            });
            // ⚠ transferSize>0 ARANMAZ: önbellekten gelen yanıt 0 döner, yani sağlıklı bir
            // yüklemeyi başarısız gösterirdi. Girdinin VARLIĞI = istek yapıldı.
            net = ents.length ? 'istek-var' : 'ISTEK-YOK';
        } catch (e) { }

        // DAVRANIŞ 2 — kuyruk: shim hâlâ ayakta mı?
        // ⚠ ASİMETRİK OKUNUR, spinwheel'in uyarısı: `q` TEMBEL üretiliyor
        // ((c[a].q = c[a].q || []).push(...)), yani shim HİÇ ÇAĞRILMAMIŞSA q YOKTUR.
        // Bu yüzden 'q VAR' -> tag devralmadı (GÜÇLÜ kanıt); 'q YOK' -> hiçbir şey bilinmiyor.
        var q = 'bilinmiyor';
        try { if (window.clarity && window.clarity.q) q = 'KUYRUK-AYAKTA'; } catch (e) { }

        // DAVRANIŞ 3 — collect: _clck/_clsk YAZILDI MI? Clarity sunucusuyla konuşulmadan
        // yazılmaz, dolayısıyla en güçlü tek sinyal budur (spinwheel ölçtü).
        // ⚠ Ürünün cookie polyfill'i bunları localStorage'a proxy'liyor -> İKİ KAYNAĞA DA bakılır.
        // 🔴 VE BU YALNIZ iOS/Mac MESELESİ DEĞİL: ilk yazdığımda gerekçeyi 'WKWebView app://
        // çerezlerini engelliyor' diye dar yazmıştım; counterreflexgame ÇALIŞAN uygulamada ölçtü
        // ve `_clsk` WINDOWS'ta da yalnız localStorage polyfill'inde çıktı, `document.cookie`'de
        // YOKTU. Yani iki-kaynak kontrolü her platformda taşıyıcı — tek kaynağa bakan bir
        // teşhis Windows'ta da yanlış negatif verir.
        // ⚠ Ayrıca bazı ürünlerin polyfill'i `document.cookie` GETTER'ını ezip iki kaynağı
        // BİRLEŞTİREREK döndürüyor (matchinggame); orada tek kaynak çoğu zaman yeter ama
        // override ÇALIŞMADAN ÖNCE ölçersek yine yanıltır. İkisini de okumak her iki deseni kapsar.
        var clk = false;
        try {
            var jar = (document.cookie || '') + ';' + (localStorage.getItem('ak_cookie_polyfill') || '');
            clk = jar.indexOf('_clsk') >= 0 || jar.indexOf('_clck') >= 0;
        } catch (e) { }

        var line = '[clarity-bridge] ' + phase + ': fn=' + (hasFn ? 'var' : 'YOK') +
                   ', tagDom=' + (hasTag ? 'var' : 'YOK') + ', net=' + net +
                   ', kuyruk=' + q + ', clck=' + (clk ? 'var' : 'YOK');
        // Karar YALNIZ davranış sinyallerine dayanır; fn/tagDom bilgi olarak basılır.
        if (clk) { console.log(line + '  -> CLARITY CALISIYOR'); return; }
        if (net === 'ISTEK-YOK') {
            console.warn(line + '  -> TAG HIC ISTENMEDI: urunun index.html dosyasina Clarity tag i eklenmemis olabilir');
            return;
        }
        if (q === 'KUYRUK-AYAKTA') {
            console.warn(line + '  -> TAG DEVRALMADI: cagrilar kuyrukta birikiyor, veri gitmiyor');
            return;
        }
        console.log(line + '  -> KESIN DEGIL (collect kaniti yok; henuz erken olabilir)');
    }
    akClarityProbe('attach');
    // Gecikmeli tek atış: tag asenkron yüklenir, attach anındaki durum nihai değildir.
    // 5 sn sonra hâlâ eksikse bu GERÇEK bir eksikliktir (yarış değil).
    try { setTimeout(function () { akClarityProbe('5s'); }, 5000); } catch (e) { }
    if (window.console) console.log('[clarity-bridge] ready (injected)');
})();";

        /// <summary>
        /// Reads the device id and name once. For example, an empty id and empty name give
        /// _deviceId "unknown-device" and _friendlyName "unknown-device". An empty name with id
        /// "abc" gives friendly name "abc".
        /// </summary>
        public AppTelemetry(
            IAuthReadOnly auth,
            IAccountInfoManager account,
            IDeviceIdentity deviceIdentity,
            IAuthService authService,
            IServiceProvider services)
        {
            _auth = auth;
            _account = account;
            _services = services;

            string rawId;
            string rawName;
            try
            {
                rawId = deviceIdentity.DeviceUniqueIdentifier ?? string.Empty;
                rawName = deviceIdentity.DeviceName ?? string.Empty;
            }
            catch
            {
                rawId = string.Empty;
                rawName = string.Empty;
            }
            _deviceId = string.IsNullOrEmpty(rawId) ? "unknown-device" : rawId;
            _deviceName = rawName;
            _friendlyName = string.IsNullOrEmpty(rawName) ? _deviceId : rawName;

            // If reading these fails, the field becomes an empty string, which Log then leaves out
            // as an attribute.
            try { _appVersion = AppInfo.VersionString ?? string.Empty; } catch { _appVersion = string.Empty; }
            try { _platform = DeviceInfo.Platform.ToString(); } catch { _platform = string.Empty; }

            _auth.LoginStatusChanged += OnLoginStatusChanged;

            // Maps auth-service events to Clarity event names. If one subscription throws, the
            // ones after it are skipped silently.
            try
            {
                authService.OpenAuthorizePage += _ => Event("login_authorize_shown");
                authService.NewUserSignedUp += () => Event("signup");

                authService.PaywallNavigationRequired += _ => Event("login_paywall_required");

                authService.ForceUpdateRequired += () => Event("login_force_update");
            }
            catch { }

            // If already logged in at construction, run the login path now so the user attributes,
            // identity and "login" event are queued for the first attach.
            if (_auth.IsLoggedIn)
            {
                OnLoginStatusChanged(this, true);
            }
        }



        /// <summary>
        /// Updates _lastScreen before logging, so the "from" value is the route that was active
        /// before this one.
        /// </summary>
        private void OnRouteChanged(object sender, string route)
        {



            try
            {
                string prev = _lastScreen ?? string.Empty;
                _lastScreen = route;
                Set("screen", route);
                Log("screen_view", ("screen", route), ("from", prev));
            } catch { }
        }
        /// <summary>
        /// These only enqueue. Delivery happens at once if a runtime is attached, and otherwise on
        /// the next successful attach.
        /// </summary>
        public void Event(string name) => Enqueue("clarityEvent", name);
        public void Set(string key, string value) => Enqueue("claritySet", key, value);
        public void Identify(string customId, string friendlyName) => Enqueue("clarityIdentify", customId, friendlyName);

        /// <summary>
        /// Attribute names that Log may set itself. A caller's attribute with one of these names is
        /// renamed with an "event_" prefix, so ("plan", x) arrives as "event_plan" and cannot
        /// overwrite the real plan.
        /// </summary>
        private static bool IsReservedAttributeKey(string key) =>
            key is "source" or "appVersion" or "deviceName" or "platform"
                 or "deviceId" or "language" or "severity" or "plan"
                 or "operatorUserId" or "operatorEmail" or "message";

        /// <summary>
        /// Writes an info-level Sentry log. Context attributes come first, then the caller's
        /// attributes, skipping any with an empty key or null value. Every failure, including a
        /// missing language, plan or user, is swallowed, so telemetry never throws to the caller.
        /// </summary>
        public void Log(string message, params (string Key, object Value)[] attributes)
        {
            try
            {
                SentrySdk.Logger.LogInfo(l =>
                {
                    l.SetAttribute("source", "booth");
                    if (!string.IsNullOrEmpty(_appVersion)) l.SetAttribute("appVersion", _appVersion);
                    if (!string.IsNullOrEmpty(_platform)) l.SetAttribute("platform", _platform);
                    if (!string.IsNullOrEmpty(_deviceId)) l.SetAttribute("deviceId", _deviceId);
                    if (!string.IsNullOrEmpty(_deviceName)) l.SetAttribute("deviceName", _deviceName);
                    try
                    {
                        string lang = LocalizationService.Instance?.Culture?.TwoLetterISOLanguageName;
                        if (!string.IsNullOrEmpty(lang)) l.SetAttribute("language", lang);
                    }
                    catch { }
                    string plan = CurrentPlan();
                    if (!string.IsNullOrEmpty(plan)) l.SetAttribute("plan", plan);
                    try
                    {
                        string userId = _auth.UserId;
                        string email = _account.Current?.Email;
                        if (!string.IsNullOrEmpty(userId)) l.SetAttribute("operatorUserId", userId);
                        if (!string.IsNullOrEmpty(email)) l.SetAttribute("operatorEmail", email);
                    }
                    catch { }
                    if (attributes is not null)
                    {
                        foreach (var (k, v) in attributes)
                        {
                            if (string.IsNullOrEmpty(k) || v is null) continue;
                            string key = IsReservedAttributeKey(k) ? "event_" + k : k;
                            // Strings, ints and doubles pass through with their type. A bool
                            // becomes "true" or "false", and anything else becomes its ToString
                            // text.
                            switch (v)
                            {
                                case string s: l.SetAttribute(key, s); break;
                                case bool b: l.SetAttribute(key, b ? "true" : "false"); break;
                                case int i: l.SetAttribute(key, i); break;
                                case double d: l.SetAttribute(key, d); break;
                                default: l.SetAttribute(key, v.ToString() ?? string.Empty); break;
                            }
                        }
                    }
                }, message);
            }
            catch { }
        }

        public void DetachJsRuntime() => _js = null;

        /// <summary>
        /// Clears the runtime only if it is still the current one, so a stale page that detaches
        /// late cannot drop a newer attach.
        /// </summary>
        public void DetachJsRuntime(object js)
        {
            if (ReferenceEquals(_js, js)) _js = null;
        }

        /// <summary>
        /// Ignores anything that is not an IJSRuntime. The attach runs fire-and-forget, so calls
        /// stay queued until AttachAsync completes.
        /// </summary>
        public void AttachJsRuntime(object js)
        {
            if (js is not IJSRuntime runtime) return;
            HookRouteChangedOnce();
            _ = AttachAsync(runtime);
        }

        /// <summary>
        /// Waits 1.5 s, ensures the shared WebView scripts, then evals the bridge. If eval fails it
        /// returns without storing the runtime, and the queue keeps filling up to MaxQueue. Only
        /// after success does Flush see the runtime. Identity is then queued behind the earlier
        /// calls and everything is flushed in order.
        /// </summary>
        private async Task AttachAsync(IJSRuntime runtime)
        {
            try { await Task.Delay(1500).ConfigureAwait(false); } catch { }
            await WebViewScripts.EnsureAsync(runtime).ConfigureAwait(false);
            try
            {
                await runtime.InvokeVoidAsync("eval", ClarityBridgeSource);
            }
            catch
            {
                return;
            }
            _js = runtime;
            EmitIdentity();
            Flush();
        }

        /// <summary>
        /// The flag is set before the lookup, so a notifier that is not registered on the first
        /// attach is never looked up again.
        /// </summary>
        private void HookRouteChangedOnce()
        {
            if (_routeHooked) return;
            _routeHooked = true;
            try
            {
                if (_services.GetService(typeof(IScreenRouteNotifier)) is IScreenRouteNotifier notifier)
                {
                    notifier.RouteChanged += OnRouteChanged;
                    return;
                }
            }
            catch { }
        }

        /// <summary>
        /// Does nothing when no runtime is attached. Otherwise it waits at most 3 s for the
        /// localStorage stamp and swallows any failure.
        /// </summary>
        public async Task SignalShellSwapAsync()
        {
            var js = _js;
            if (js is null) return;
            try { await js.InvokeVoidAsync("claritySignalShellSwap").AsTask().WaitAsync(TimeSpan.FromSeconds(3)); }
            catch { }
        }

        /// <summary>
        /// On logout it resets the display name to the device name (or id if there is none), blanks
        /// the user tags and identifies again. The "logout" event is sent even if that reset
        /// throws. On login the email becomes the display name only when it is present.
        /// </summary>
        private void OnLoginStatusChanged(object sender, bool loggedIn)
        {
            if (!loggedIn)
            {
                try
                {
                    _friendlyName = string.IsNullOrEmpty(_deviceName) ? _deviceId : _deviceName;
                    Set("operatorUserId", string.Empty);
                    Set("operatorEmail", string.Empty);
                    EmitIdentity();
                }
                catch { }
                Event("logout");
                return;
            }
            try
            {
                string userId = _auth.UserId;
                string email = _account.Current?.Email;
                if (!string.IsNullOrEmpty(email)) _friendlyName = email;

                if (!string.IsNullOrEmpty(userId)) Set("operatorUserId", userId);
                if (!string.IsNullOrEmpty(email))  Set("operatorEmail", email);
                EmitIdentity();
                Event("login");
            }
            catch { }
        }

        /// <summary>
        /// Uses the device id as the custom id, so one device keeps the same Clarity identity
        /// across users, and only the friendly name changes. Platform and app version are read live
        /// here rather than from the cached fields.
        /// </summary>
        private void EmitIdentity()
        {
            Identify(_deviceId, _friendlyName);
            Set("deviceId", _deviceId);
            if (!string.IsNullOrEmpty(_deviceName)) Set("deviceName", _deviceName);
            try
            {
                Set("platform", DeviceInfo.Platform.ToString());
                Set("webview", WebViewEngine());
                Set("appVersion", AppInfo.VersionString);
                string lang = LocalizationService.Instance?.Culture?.TwoLetterISOLanguageName;
                if (!string.IsNullOrEmpty(lang)) Set("language", lang);
                string plan = CurrentPlan();
                if (!string.IsNullOrEmpty(plan)) Set("plan", plan);
            }
            catch { }
        }

        /// <summary>
        /// Any platform not listed here reports "Unknown".
        /// </summary>
        private static string WebViewEngine()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                return "WKWebView";
            if (DeviceInfo.Platform == DevicePlatform.Android)
                return "AndroidWebView";
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
                return "WebView2";
            return "Unknown";
        }

        /// <summary>
        /// Drops the oldest call when full, adds the new one and flushes at once, so with a runtime
        /// attached each call leaves immediately. The call is still queued while detached.
        /// </summary>
        private void Enqueue(string fn, params object[] args)
        {
            try
            {
                if (_pending.Count >= MaxQueue)
                {
                    _pending.TryDequeue(out _);
                }
                _pending.Enqueue((fn, args));

                if (_js is null && !_neverAttachedWarned)
                {
                    _neverAttachedCount++;
                    if (_neverAttachedCount >= NeverAttachedWarnAt)
                    {
                        _neverAttachedWarned = true;
                    }
                }
                Flush();
            }
            catch { }
        }

        /// <summary>
        /// Starts each JS call without awaiting it. ObserveDeliveryAsync watches each one for a
        /// timeout or fault.
        /// </summary>
        private void Flush()
        {
            var js = _js;
            if (js is null) return;
            while (_pending.TryDequeue(out var call))
            {
                try
                {
                    var delivery = js.InvokeVoidAsync(call.Fn, call.Args).AsTask();
                    _ = ObserveDeliveryAsync(delivery, js, call);
                }
                catch { }
            }
        }

        /// <summary>
        /// On a timeout or fault, detaches this runtime only if it is still current and requeues
        /// the call at the tail if there is room. The requeued call therefore lands after any calls
        /// queued since, and waits for the next attach.
        /// </summary>
        private async Task ObserveDeliveryAsync(Task task, IJSRuntime js, (string Fn, object[] Args) call)
        {
            try { await task.WaitAsync(DeliveryTimeout).ConfigureAwait(false); }
            catch
            {
                // Reads the task's Exception if it faults later, so an abandoned delivery does not
                // raise an unobserved task exception.
                task.ContinueWith(t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                DetachJsRuntime(js);
                try { if (_pending.Count < MaxQueue) _pending.Enqueue(call); } catch { }
            }
        }
    }
}
