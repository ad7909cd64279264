/*
 * Decides how to show a paywall or subscription notice and follows a native purchase through to
 * completion. Requests come from the auth service's PaywallNavigationRequired event and from the
 * public Show* methods. EffectiveRoute picks the result from the subscription origin, the trial
 * state and the web-billing flag: a store-managed notice, a managed-elsewhere notice, a server
 * paywall in a modal WebView, or the RevenueCat native paywall. After a native purchase, the first
 * CustomerInfoUpdated carrying an active entitlement starts polling CheckAndCompletePaywallAsync,
 * which ends by raising PaywallCompleted or PaywallDismissed. Separately, PurchaseCompleted logs
 * analytics once per product and transaction, then starts a background refresh that waits until
 * the license data changes.
 */
using GalriVio.AuthLibrary.Core.Models.OAuth;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Models;
using GalriVio.Client.RevenueCatLibrary.Interfaces;
using GalriVio.Client.RevenueCatLibrary.Models;
using GalriVio.Client.RevenueCatLibrary.Enums;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using System.Diagnostics;
using GalriVio.Client.AuthLibrary.UI.MAUI.Localization;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI;
using GalriVio.Client.CommonLibrary.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Trace = System.Diagnostics.Trace;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services;

/// <summary>
/// RevenueCat MAUI UI'sini sarar ve Auth katmanıyla entegre eder.
/// </summary>
public class PaywallService : IPaywallService
{
    /// <summary>
    /// Completion polling makes at most 60 checks with 3000 ms between them. That gives 59 waits,
    /// about 177 s, before PaywallDismissed is raised.
    /// </summary>
    private const int PollMaxAttempts = 60;
    private const int PollDelayMs = 3000;
    /// <summary>
    /// Wait after a login event before running a deferred presenter, so the post-login navigation
    /// has time to finish first.
    /// </summary>
    private const int NavigationCompletionDelayMs = 2000;
    private readonly IAuthService _authService;
    private readonly IRevenueCatPaywall _revenueCatPaywall;
    private readonly IRevenueCatBilling _revenueCatBilling;
    private readonly IDeviceLicenseInfoManager? _licenseManager;
    private readonly IUserDialogNotifier? _userDialog;
    private readonly IAppTelemetry? _telemetry;
    /// <summary>
    /// Set by the first CustomerInfoUpdated that has an active entitlement, so later updates cannot
    /// start a second completion flow. Reset each time the mobile paywall is shown.
    /// </summary>
    private bool _purchaseHandled;
    /// <summary>
    /// True while StartCompletionPollingAsync runs. It stops polling from starting twice and also
    /// stops OnPaywallPurchaseCompleted from starting the post-purchase sync alongside it.
    /// </summary>
    private bool _pollingActive;

    /// <summary>Son satın alma olayının kimliği; aynı purchase RevenueCat'ten hem events hem CustomerInfo kanallarından gelince tek loglama için.</summary>
    private string? _lastLoggedPurchaseKey;
    /// <summary>
    /// Holds only one deferred presenter; a later DeferOrPresentMobile call replaces the earlier
    /// one. OnAuthLoginStatusChanged takes it and clears it.
    /// </summary>
    private Func<Task>? _pendingMobilePaywallPresenter;
    /// <summary>
    /// Tracks the server paywall page together with the root page it was pushed onto.
    /// IsServerPaywallOpen treats the page as open only while both still match.
    /// </summary>
    private PaywallWebViewPage? _openServerPaywallPage;
    private Microsoft.Maui.Controls.Page? _serverPaywallHostRoot;
    /// <summary>
    /// Set for the whole time ShowServerPaywallAsync is fetching the signed URL, so a second call
    /// in that window is suppressed instead of opening a duplicate page.
    /// </summary>
    private bool _serverPaywallOpening;
    /// <summary>
    /// Post-purchase sync makes at most 20 refreshes, 3000 ms apart, which is about 60 s.
    /// </summary>
    private const int PostPurchaseMaxAttempts = 20;
    private const int PostPurchaseDelayMs = 3000;
    /// <summary>
    /// Token source of the newest post-purchase sync. Swapping in a new one cancels the run still
    /// in progress.
    /// </summary>
    private CancellationTokenSource? _postPurchaseCts;
    /// <summary>
    /// Static, so the culture-change handler is attached once per process. The handler captures
    /// whichever instance attached it first.
    /// </summary>
    private static bool _paywallLanguageHooked;

    /// <summary>
    /// Handles RevenueCat's PurchaseCompleted event: de-duplicates it, records analytics and
    /// telemetry, and may start the license sync. Any exception is swallowed, so the purchase event
    /// never fails.
    /// </summary>
    private void OnPaywallPurchaseCompleted(object? sender, PaywallPurchaseEventArgs e)
    {
        try
        {
            string? productId = e.ProductIdentifier;
            string? txnId = e.TransactionIdentifier;
            // A purchase without a product id is ignored completely: no analytics and no sync.
            if (string.IsNullOrEmpty(productId)) return;

            // Example: product "pro_monthly" with transaction "t1" gives the key "pro_monthly|t1".
            // With no transaction id the key is "pro_monthly|", so a repeat without an id is also
            // dropped.
            string key = productId + "|" + txnId;
            if (key == _lastLoggedPurchaseKey) return;   // event+CustomerInfo ikilemesi
            _lastLoggedPurchaseKey = key;

            // If the SKU is not in the map yet, the tuple stays at its default: amount 0 and a
            // null currency.
            _priceBySku.TryGetValue(productId, out var price);
            AppAnalytics.LogPurchase(price.amount, price.currency, productId, txnId);
            Tel("mobile_purchase_completed", ("product_id", productId),
                ("has_txn", !string.IsNullOrEmpty(txnId)));

            // The sync needs a logged-in user. It is skipped while completion polling runs,
            // because that polling already drives the post-purchase flow.
            if (_authService.IsLoggedin && !_pollingActive)
            {
                StartPostPurchaseSync(productId);
            }
        }
        catch (Exception)
        {
            // ignore
        }
    }

    /// <summary>
    /// Replaces any running sync with a new one. The kind is worked out from the product id, and
    /// the work runs on the thread pool without being awaited.
    /// </summary>
    private void StartPostPurchaseSync(string productId)
    {
        var cts = new CancellationTokenSource();
        // Interlocked.Exchange swaps the token source atomically, so only the newest run keeps a
        // live token. Cancel is wrapped because the old source may already be in an unusable
        // state.
        var old = Interlocked.Exchange(ref _postPurchaseCts, cts);
        try { old?.Cancel(); } catch { }

        // Example: "Credits_500" becomes "credits" (the match ignores case) and "pro_yearly"
        // becomes "subscription". The kind is used only in trace output and telemetry.
        string kind = productId.Contains("credit", StringComparison.OrdinalIgnoreCase)
            ? "credits" : "subscription";
        _ = Task.Run(() => RunPostPurchaseSyncAsync(kind, cts.Token));
    }

    /// <summary>
    /// Captures a license signature, then every 3 s refreshes user info until the signature differs
    /// or 20 attempts pass. Each outcome is reported to telemetry.
    /// </summary>
    private async Task RunPostPurchaseSyncAsync(string kind, CancellationToken ct)
    {
        var before = LicenseSignature();
        Trace.WriteLine($"[PURCHASESYNC] basladi kind={kind}");
        for (int attempt = 1; attempt <= PostPurchaseMaxAttempts; attempt++)
        {
            // The wait comes before the refresh, so the first check happens 3 s after start. A
            // cancelled wait ends the run silently, with no timeout telemetry.
            try { await Task.Delay(PostPurchaseDelayMs, ct); }
            catch (OperationCanceledException) { return; }

            bool refreshed = false;
            // A refresh that throws counts as not refreshed and the loop retries.
            try { refreshed = await _authService.RefreshUserInfoAsync(); }
            catch { /* sessiz; retry */ }

            // Both conditions are needed: a successful refresh, and license data that now
            // serializes differently from the snapshot taken before.
            if (refreshed && LicenseSignature() != before)
            {
                Trace.WriteLine($"[PURCHASESYNC] lisans guncellendi kind={kind} attempt={attempt}");
                Tel("purchase_sync_done", ("kind", kind), ("attempts", attempt));
                return;
            }
        }
        // Reached only after all 20 attempts saw no change.
        Trace.WriteLine($"[PURCHASESYNC] {PostPurchaseMaxAttempts} denemede degisiklik gorulmedi kind={kind}");
        Tel("purchase_sync_timeout", ("kind", kind), ("attempts", PostPurchaseMaxAttempts));
    }

    /// <summary>
    /// Builds a comparable string from credits, plan, subscription and whether a trial exists. It
    /// returns an empty string when there is no license data, so going from no data to any data
    /// counts as a change.
    /// </summary>
    private string LicenseSignature()
    {
        var info = _licenseManager?.Current?.LicenseData;
        if (info is null) return "";
        try
        {
            return System.Text.Json.JsonSerializer.Serialize(new
            {
                info.Credits,
                info.Plan,
                info.Subscription,
                Trial = info.Trial != null
            });
        }
        catch
        {
            // If serialization throws, only the credit count is compared, so a plan-only change
            // would go unnoticed in that case.
            return info.Credits.ToString();
        }
    }

    /// <inheritdoc />
    public event System.EventHandler? PurchaseProcessingStarted;

    /// <inheritdoc />
    public event System.EventHandler? PaywallCompleted;

    /// <inheritdoc />
    public event System.EventHandler? PaywallDismissed;

    // Fiyat haritası: ürün ID -> (fiyat, para birimi).
    private readonly System.Collections.Generic.Dictionary<string, (double amount, string currency)> _priceBySku = new();

    /// <summary>
    /// PaywallService'i başlatır.
    /// </summary>
    public PaywallService(IAuthService authService, IRevenueCatPaywall revenueCatPaywall, IRevenueCatBilling revenueCatBilling, IUserDialogNotifier? userDialog = null, IAppTelemetry? telemetry = null, IDeviceLicenseInfoManager? licenseManager = null)
    {
        // Optional dependencies may be null. Every later use checks for null: Tel, the dialog
        // helpers and LicenseSignature.
        _licenseManager = licenseManager;

        _authService = authService;
        _revenueCatPaywall = revenueCatPaywall;
        _revenueCatBilling = revenueCatBilling;
        _userDialog = userDialog;
        _telemetry = telemetry;
        // Hooks the auth events so that a paywall request is routed and a deferred presenter runs
        // after login.
        _authService.PaywallNavigationRequired += OnPaywallNavigationRequired;
        _authService.LoginStatusChanged += OnAuthLoginStatusChanged;

        // Purchase analytics and the post-purchase sync hang off this event, whichever path
        // presented the native paywall.
        _revenueCatPaywall.PurchaseCompleted += OnPaywallPurchaseCompleted;

        // Registers the "Auth" resource set that L reads its keys from.
        LocalizationService.Register("Auth", AuthResource.ResourceManager);
        ApplyPaywallLanguage();
        // Checked and set without locking, so this one-time hook assumes construction happens on
        // one thread.
        if (!_paywallLanguageHooked)
        {
            _paywallLanguageHooked = true;
            LocalizationService.CultureChanged += (_, _) =>
            {
                ApplyPaywallLanguage();
                RefreshOfferingsForLanguage();
            };
        }
    }

    private void ApplyPaywallLanguage()
    {
    }

    private void RefreshOfferingsForLanguage()
    {
    }

    /// <summary>
    /// Telemetri kaydı (varsa).
    /// </summary>
    private void Tel(string evt, params (string Key, object? Value)[] attrs)
    {
        // No-op without a telemetry sink. Otherwise it sends the bare event name, then the same
        // name again with its key/value attributes.
        if (_telemetry is null) return;
        try
        {
            _telemetry.Event(evt);
            _telemetry.Log(evt, attrs);
        }
        catch { /* telemetry asla rota/akışı kırmaz */ }
    }

    /// <summary>
    /// Prepares a server message for telemetry. Null or whitespace becomes an empty string; other
    /// text is trimmed and cut to 120 characters, so a 300-character message keeps only its first
    /// 120.
    /// </summary>
    private static string TrimMsg(string? msg)
    {
        if (string.IsNullOrWhiteSpace(msg)) return "";
        msg = msg.Trim();
        return msg.Length <= 120 ? msg : msg[..120];
    }

    private static void DumpResponse(string where, OAuthTokenResponse r)
    {
    }

    /// <summary>
    /// Store opens the native store paywall, Web the server paywall, Blocked a managed-elsewhere
    /// notice, and Fallback depends on the platform and billing mode.
    /// </summary>
    private enum PaywallRoute { Store, Web, Blocked, Fallback }

    /// <summary>
    /// Example: origin OriginWeb during a trial, without web billing, gives Fallback instead of
    /// Web. A trial can then still buy through the store. Each such override is logged.
    /// </summary>
    private PaywallRoute EffectiveRoute(SubscriptionOrigin? origin, bool isTrial)
    {
        var routed = ResolveRoute(origin);
        if (isTrial && !WebBilling &&
            (routed == PaywallRoute.Web || routed == PaywallRoute.Blocked))
        {
            Tel("paywall_route_trial_override", ("from", routed.ToString()), ("origin", origin?.ToString() ?? "none"));
            return PaywallRoute.Fallback;
        }
        return routed;
    }

    /// <summary>
    /// True when the trial has more than zero remaining days, or when the subscription is flagged
    /// as a trial. A trial with 0 days and no subscription gives false.
    /// </summary>
    private static bool IsTrialResponse(OAuthTokenResponse response)
    {
        if (response.Trial is { RemainingDays: > 0 }) return true;
        return response.Subscription?.IsTrial ?? false;
    }

    /// <summary>
    /// Same trial check as IsTrialResponse, but based on the current device license data instead of
    /// a token response.
    /// </summary>
    private bool IsTrialNow()
    {
        return (_licenseManager?.Current?.LicenseData).IsTrialSubscription();
    }

    /// <summary>
    /// Read from the distribution settings on every access, not cached.
    /// </summary>
    private static bool WebBilling => AppDistribution.UsesWebBilling;

    /// <summary>
    /// Reseller subscriptions are Blocked. Direct, unspecified, null and any unknown origin all
    /// fall back to Fallback.
    /// </summary>
    private static PaywallRoute ResolveRoute(SubscriptionOrigin? origin) => origin switch
    {
        SubscriptionOrigin.OriginAppStore => PaywallRoute.Store,
        SubscriptionOrigin.OriginWeb => PaywallRoute.Web,
        SubscriptionOrigin.OriginReseller => PaywallRoute.Blocked,
        SubscriptionOrigin.OriginDirectRc or SubscriptionOrigin.OriginUnspecified or null => PaywallRoute.Fallback,
        _ => PaywallRoute.Fallback,
    };

    /// <summary>
    /// Routes a paywall request coming from the auth layer. Windows shows pages straight on the
    /// main thread; other platforms go through DeferOrPresentMobile.
    /// </summary>
    private void OnPaywallNavigationRequired(OAuthTokenResponse response)
    {
        DumpResponse("OnPaywallNavigationRequired", response);
        var route = EffectiveRoute(response.Subscription?.Origin, IsTrialResponse(response));
        Trace.WriteLine($"[PAYWALL] gerekli: route={route} origin={response.Subscription?.Origin.ToString() ?? "-"} platform={DeviceInfo.Platform} loggedIn={_authService.IsLoggedin}");

        switch (route)
        {
            case PaywallRoute.Web:
                if (DeviceInfo.Platform == DevicePlatform.WinUI)
                    MainThread.BeginInvokeOnMainThread(async () => await ShowServerPaywallAsync(isSubscription: true));
                else
                    DeferOrPresentMobile(() => ShowServerPaywallAsync(isSubscription: true));
                return;

            case PaywallRoute.Store:
                if (WebBilling)
                {
                    // Store only comes from OriginAppStore, which was read from
                    // response.Subscription, so Subscription is non-null here. The store name
                    // selects the notice's link.
                    Tel("paywall_route_blocked", ("route", "store"), ("origin", response.Subscription!.Origin.ToString()));
                    var store = response.Subscription.Store;
                    if (DeviceInfo.Platform == DevicePlatform.WinUI)
                        MainThread.BeginInvokeOnMainThread(async () => await ShowStoreManagedNoticeAsync(store));
                    else
                        DeferOrPresentMobile(() => ShowStoreManagedNoticeAsync(store));
                    return;
                }
                RouteMobilePaywall(response);
                return;

            case PaywallRoute.Blocked:
                // Blocked only comes from the reseller origin of a non-null Subscription, because
                // a trial override would have turned it into Fallback.
                Tel("paywall_route_blocked", ("route", "managed_elsewhere"), ("origin", response.Subscription!.Origin.ToString()));
                if (DeviceInfo.Platform == DevicePlatform.WinUI)
                    MainThread.BeginInvokeOnMainThread(async () => await ShowManagedElsewhereNoticeAsync(response.Subscription!.Origin));
                else
                    DeferOrPresentMobile(() => ShowManagedElsewhereNoticeAsync(response.Subscription!.Origin));
                return;

            // On Windows, Fallback always opens the server paywall. On mobile it uses the server
            // paywall with web billing, and the native store paywall otherwise.
            case PaywallRoute.Fallback:
            default:
                if (DeviceInfo.Platform == DevicePlatform.WinUI)
                    MainThread.BeginInvokeOnMainThread(async () => await ShowServerPaywallAsync(isSubscription: true));
                else if (WebBilling)
                    DeferOrPresentMobile(() => ShowServerPaywallAsync(isSubscription: true));
                else
                    RouteMobilePaywall(response);
                return;
        }
    }

    private void RouteMobilePaywall(OAuthTokenResponse response)
        => DeferOrPresentMobile(() => ShowMobilePaywallAsync(response));

    /// <summary>
    /// While the auth service reports logged in, the presenter is stored and runs only after a
    /// later LoginStatusChanged reports true. Otherwise it is queued on the main thread at once.
    /// </summary>
    private void DeferOrPresentMobile(Func<Task> presenter)
    {
        if (_authService.IsLoggedin)
        {
            _pendingMobilePaywallPresenter = presenter;
            return;
        }
        MainThread.BeginInvokeOnMainThread(async () => await presenter());
    }

    /// <summary>
    /// Looks up a key in the "Auth" resource set registered in the constructor.
    /// </summary>
    private static string L(string key) => LocalizationService.GetValue(key, "Auth");

    /// <summary>
    /// Tells the user the subscription belongs to a store. It uses the dialog notifier if one
    /// exists, otherwise an alert on the first window's root page, and does nothing if neither is
    /// there.
    /// </summary>
    private async Task ShowStoreManagedNoticeAsync(string? store)
    {
        var (storeName, url) = ResolveStoreLink(store);
        var title = L("PaywallStoreManagedTitle");
        // The store name fills the {0} placeholder of the localized message.
        var message = string.Format(L("PaywallStoreManagedMessage"), storeName);

        if (_userDialog is not null)
        {
            if (url is not null)
                await _userDialog.ShowDialogMessageAsync(
                    UserDialogNotifierType.None, message, title, L("PaywallStoreOpenButton"),
                    () => OpenUrlSafeAsync(url), L("Cancel"), null);
            else
                await _userDialog.ShowDialogMessageAsync(UserDialogNotifierType.None, message, title, "OK");
            return;
        }

        var mainPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        if (mainPage is null)
            return;
        // Without a store link the alert only has a dismiss button. With one, the link opens only
        // if the user confirms.
        if (url is null)
            await mainPage.DisplayAlert(title, message, L("Cancel"));
        else if (await mainPage.DisplayAlert(title, message, L("PaywallStoreOpenButton"), L("Cancel")))
            await OpenUrlSafeAsync(url);
    }

    /// <summary>
    /// Launcher failures are swallowed, so callers never see an exception from opening a link.
    /// </summary>
    private static async Task OpenUrlSafeAsync(string url)
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(url);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Matching ignores case: "apple" and "play" get a store name and a link. Anything else,
    /// including null, gets a generic localized name and no link, which turns the notice into
    /// information only.
    /// </summary>
    private static (string Name, string? Url) ResolveStoreLink(string? store) => store?.ToLowerInvariant() switch
    {
        "apple" => ("App Store", "https://apps.apple.com/account/subscriptions"),
        "play" => ("Google Play", "https://play.google.com/store/account/subscriptions"),
        _ => (L("PaywallStoreGeneric"), null)
    };

    /// <summary>
    /// The reseller origin gets its own message; every other origin gets the manual-management
    /// message.
    /// </summary>
    private async Task ShowManagedElsewhereNoticeAsync(SubscriptionOrigin origin)
    {
        var title = L("PaywallManagedElsewhereTitle");
        var message = origin == SubscriptionOrigin.OriginReseller
            ? L("PaywallManagedElsewhereReseller")
            : L("PaywallManagedElsewhereManual");

        if (_userDialog is not null)
        {
            await _userDialog.ShowDialogMessageAsync(UserDialogNotifierType.None, message, title, "OK");
            return;
        }

        var mainPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        if (mainPage is not null)
            await mainPage.DisplayAlert(title, message, L("Cancel"));
    }

    /// <summary>
    /// The dialog is forced onto the main thread because callers may resume on a pool thread after
    /// EnsureRevenueCatReadyAsync, which uses ConfigureAwait(false).
    /// </summary>
    private async Task ShowPaywallUnavailableNoticeAsync()
    {
        var title = L("PaywallUnavailableTitle");
        var message = L("PaywallUnavailableMessage");

        try
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (_userDialog is not null)
                {
                    await _userDialog.ShowDialogMessageAsync(
                        UserDialogNotifierType.None,
                        message,
                        title,
                        "OK");
                    return;
                }

                var mainPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
                if (mainPage is not null)
                    await mainPage.DisplayAlert(title, message, L("Cancel"));
            });
        }
        catch (Exception)
        {
            // Bilgi diyalogu açılamazsa sessizce yut.
        }
    }

    private void OnAuthLoginStatusChanged(object? sender, bool isLoggedIn)
    {
        // The presenter is read and cleared before it is scheduled, so a second login event cannot
        // run it again.
        if (!isLoggedIn) return;

        Func<Task>? pending = _pendingMobilePaywallPresenter;
        if (pending is null) return;
        _pendingMobilePaywallPresenter = null;
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(NavigationCompletionDelayMs); // Navigation tamamlanmasını bekle
            await pending();
        });
    }

    /// <inheritdoc />
    public async Task ShowSubscriptionPaywallAsync(string? targetPlan = null)
    {
        // Routing here uses the current license state instead of a token response.
        var origin = _authService.CurrentSubscriptionOrigin;
        var isTrial = IsTrialNow();
        var route = EffectiveRoute(origin, isTrial);
        switch (route)
        {
            case PaywallRoute.Store:
                if (WebBilling)
                {
                    Tel("paywall_route_blocked", ("route", "store"), ("origin", origin?.ToString() ?? "Store"));
                    await ShowStoreManagedNoticeAsync(_authService.CurrentSubscriptionStore);
                    return;
                }
                // A Store route without web billing falls through to the shared tail, the same
                // path as Fallback.
                break;
            case PaywallRoute.Blocked:
                // Blocked only arises from OriginReseller, so origin has a value here.
                Tel("paywall_route_blocked", ("route", "managed_elsewhere"), ("origin", origin!.Value.ToString()));
                await ShowManagedElsewhereNoticeAsync(origin.Value);
                return;
            case PaywallRoute.Web:
                await ShowServerPaywallAsync(isSubscription: true, targetPlan);
                return;
        }

        // Reached for Store without web billing and for Fallback: the server paywall with web
        // billing, otherwise the native "default" offering.
        if (WebBilling)
            await ShowServerPaywallAsync(isSubscription: true, targetPlan: targetPlan);
        else
            await PresentPaywallTrackedAsync("default");
    }

    /// <inheritdoc />
    public async Task ShowCreditsPaywallAsync()
    {
        // Credits never look at the origin: the server credits page with web billing, otherwise
        // the native "credits" offering.
        if (WebBilling)
            await ShowServerPaywallAsync(isSubscription: false);
        else
            await PresentPaywallTrackedAsync("credits");
    }

    /// <summary>
    /// Presents a native offering once RevenueCat is ready, filling the price map first so purchase
    /// analytics can find prices. Unlike ShowMobilePaywallAsync, it neither logs in to RevenueCat
    /// nor subscribes to CustomerInfoUpdated, so follow-up on this path comes only from
    /// PurchaseCompleted.
    /// </summary>
    private async Task PresentPaywallTrackedAsync(string offeringIdentifier)
    {
        var kind = offeringIdentifier == "credits" ? "credits" : "subscription";
        if (!await EnsureRevenueCatReadyAsync(kind))
        {
            await ShowPaywallUnavailableNoticeAsync();
            return;
        }
        await PopulatePriceMapAsync();
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ApplyPaywallLanguage();
            try
            {
                // A presentation failure is only sent to telemetry; the caller is not told.
                _revenueCatPaywall.PresentPaywall(offeringIdentifier, true);
            }
            catch (Exception e)
            {
                Tel("paywall_present_failed", ("kind", kind), ("error_type", e.GetType().Name));
            }
        });
    }

    /// <summary>
    /// Paywall acilmadan once RevenueCat'in yapilandirilmis ve offerings'in okunabilir oldugunu bekler;
    /// sure dolarsa false doner.
    /// </summary>
    private async Task<bool> EnsureRevenueCatReadyAsync(string kind, int timeoutMs = 12000)
    {
        // Both phases share one 12000 ms budget measured by this stopwatch. Waits double from 100
        // ms and cap at 1000 ms (100, 200, 400, 800, then 1000 each), so most checks late in the
        // budget are one second apart.
        var sw = Stopwatch.StartNew();
        int delayMs = 100;
        string? firstError = null;

        // Startup runs on the main thread; afterwards the loop polls until initialization shows
        // up.
        if (!_revenueCatBilling.IsInitialized())
            await MainThread.InvokeOnMainThreadAsync(RevenueCatStartup.Start).ConfigureAwait(false);

        while (!_revenueCatBilling.IsInitialized())
        {
            // The timeout is checked before each wait, so the total can overshoot the budget by at
            // most one wait.
            if (sw.ElapsedMilliseconds >= timeoutMs)
            {
                Tel("paywall_present_skipped", ("kind", kind), ("reason", "revenuecat_not_configured"));
                return false;
            }
            await Task.Delay(delayMs).ConfigureAwait(false);
            delayMs = Math.Min(delayMs * 2, 1000);
        }

        // Second phase: RevenueCat counts as ready as soon as one offerings fetch succeeds.
        // Failures retry with the same backoff until the shared budget runs out.
        while (true)
        {
            try
            {
                await _revenueCatBilling.GetOfferings(false).ConfigureAwait(false);
                return true;
            }
            catch (Exception e)
            {
                firstError ??= e.GetType().Name + ": " + e.Message;
                if (sw.ElapsedMilliseconds >= timeoutMs)
                {
                    Tel("paywall_present_skipped", ("kind", kind), ("reason", "revenuecat_not_ready"), ("error_type", e.GetType().Name));
                    return false;
                }
            }
            await Task.Delay(delayMs).ConfigureAwait(false);
            delayMs = Math.Min(delayMs * 2, 1000);
        }
    }

    /// <summary>
    /// Overwrites entries by SKU and keeps older ones. A missing price becomes 0 and a missing
    /// currency an empty string. Errors leave the map as it was.
    /// </summary>
    private async Task PopulatePriceMapAsync()
    {
        try
        {
            var offerings = await _revenueCatBilling.GetOfferings();
            foreach (var offering in offerings)
            {
                foreach (var pkg in offering.AvailablePackages)
                {
                    string? sku = pkg.Product?.Sku;
                    if (!string.IsNullOrEmpty(sku))
                        _priceBySku[sku] = (
                            (double)(pkg.Product?.Pricing?.Price ?? 0),
                            pkg.Product?.Pricing?.CurrencyCode ?? string.Empty
                        );
                }
            }
        }
        catch (Exception) { }
    }

    /// <inheritdoc />
    public async Task ShowManageSubscriptionAsync()
    {
        // Opens the store's subscription management. Under web billing it only shows a store
        // notice, and only for a store-origin subscription.
        var origin = _authService.CurrentSubscriptionOrigin;
        var isTrial = IsTrialNow();
        if (EffectiveRoute(origin, isTrial) == PaywallRoute.Blocked)
        {
            await ShowManagedElsewhereNoticeAsync(origin!.Value);
            return;
        }
        if (WebBilling)
        {
            if (ResolveRoute(origin) == PaywallRoute.Store)
                await ShowStoreManagedNoticeAsync(_authService.CurrentSubscriptionStore);
            return;
        }

        // The management URL is requested only from an initialized RevenueCat; any failure leaves
        // it null.
        string? url = null;
        try
        {
            if (_revenueCatBilling.IsInitialized())
                url = await _revenueCatBilling.GetManagementSubscriptionUrl();
        }
        catch
        {
        }

        // The URL must point to the current platform's store host, or the default subscriptions
        // page is used. Example: on Android, a returned Apple URL is replaced with the Play page.
        bool isAndroid = DeviceInfo.Platform == DevicePlatform.Android;
        bool urlMatchesStore = !string.IsNullOrWhiteSpace(url) &&
            (isAndroid
                ? url.Contains("play.google.com", StringComparison.OrdinalIgnoreCase)
                : url.Contains("apple.com", StringComparison.OrdinalIgnoreCase));
        if (!urlMatchesStore)
            url = isAndroid
                ? "https://play.google.com/store/account/subscriptions"
                : "https://apps.apple.com/account/subscriptions";

        await OpenUrlSafeAsync(url!);
    }

    /// <inheritdoc />
    public async Task ShowManageSubscriptionWebViewAsync()
    {
        // In App Store distribution, anything except a Web route goes to native store management.
        // Otherwise a server-signed management page opens as a modal, with callbacks for store
        // links and refunds.
        var origin = _authService.CurrentSubscriptionOrigin;
        if (EffectiveRoute(origin, IsTrialNow()) == PaywallRoute.Blocked)
        {
            await ShowManagedElsewhereNoticeAsync(origin!.Value);
            return;
        }
        if (AppDistribution.IsAppStoreDistribution && EffectiveRoute(origin, IsTrialNow()) != PaywallRoute.Web)
        {
            Tel("subscription_manage_routed", ("route", "app_store"), ("origin", origin?.ToString() ?? "none"));
            await ShowManageSubscriptionAsync();
            return;
        }

        try
        {
            var manageResponse = await _authService.GetManageSubscriptionUrlAsync();
            if (manageResponse?.Success == true && !string.IsNullOrEmpty(manageResponse.PaywallUrl))
            {
                var page = new ManageSubscriptionWebViewPage(
                    manageResponse.PaywallUrl,
                    info => OnManageStoreSentinelAsync(info),
                    info => RequestRefundAsync(info));
                var mainPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
                if (mainPage != null)
                    await mainPage.Navigation.PushModalAsync(page, animated: false);
            }
        }
        catch
        {
        }
    }

    /// <inheritdoc />
    public async Task ShowSignedLinkWebViewAsync(string target, string title = "GalriVio")
    {
        // Opens a server-signed link for the target in an in-app modal WebView. Failures and
        // unsuccessful responses end silently.
        try
        {
            var linkResponse = await _authService.GetSignedLinkUrlAsync(target);
            if (linkResponse?.Success == true && !string.IsNullOrEmpty(linkResponse.Url))
            {
                var page = new InAppWebViewPage(linkResponse.Url, title);
                var mainPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
                if (mainPage != null)
                    await mainPage.Navigation.PushModalAsync(page, animated: false);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// A store the page reports with a known link opens that link directly; otherwise it falls back
    /// to ShowManageSubscriptionAsync.
    /// </summary>
    private async Task OnManageStoreSentinelAsync(StoreSentinelInfo info)
    {
        var (_, url) = ResolveStoreLink(info.Store);
        if (url is not null)
            await OpenUrlSafeAsync(url);
        else
            await ShowManageSubscriptionAsync();
    }

    private async Task RequestRefundAsync(StoreSentinelInfo info)
    {
        await ShowRefundRequestAsync();
    }

    /// <inheritdoc />
    public async Task<RefundRequestStatus> ShowRefundRequestAsync()
    {
        // Windows, Android and Mac Developer ID builds return Error without calling RevenueCat,
        // and so does an uninitialized RevenueCat.
        if (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.Android || AppDistribution.IsMacDeveloperId)
            return RefundRequestStatus.Error;
        if (!_revenueCatBilling.IsInitialized())
            return RefundRequestStatus.Error;
        return await _revenueCatBilling.BeginRefundRequestForActiveEntitlement();
    }

    /// <inheritdoc />
    public async Task<SubscriptionRenewalState?> GetSubscriptionRenewalStateAsync()
    {
        // Describes only the first active entitlement. The result is null when RevenueCat is not
        // initialized, no entitlement is active, or any call throws.
        try
        {
            if (!_revenueCatBilling.IsInitialized())
                return null;
            var info = await _revenueCatBilling.GetCustomerInfo();
            var entitlement = info?.Entitlements?.FirstOrDefault(e => e.IsActive);
            if (entitlement is null)
                return null;
            return new SubscriptionRenewalState(entitlement.IsActive, entitlement.WillRenew, entitlement.ExpirationDate);
        }
        catch
        {
            return null;
        }
    }

    private async Task ShowMobilePaywallAsync(OAuthTokenResponse response)
    {
        // Each presentation starts a fresh purchase session, so the previous session's flags
        // cannot block completion.
        _purchaseHandled = false;
        _pollingActive = false;
        DumpResponse("ShowMobilePaywallAsync ENTRY", response);

        // Kullanıcı ID'sini RevenueCat'e set et
        string? userId = response.User?.Id;

        if (!await EnsureRevenueCatReadyAsync("subscription"))
        {
            Trace.WriteLine("[PAYWALL] RevenueCat hazir degil -> paywall acilmiyor, bilgi mesaji gosteriliyor");
            await ShowPaywallUnavailableNoticeAsync();
            return;
        }

        // Logs RevenueCat in as the auth user before purchase so the purchase is tied to that
        // account. A failed login is reported and presentation continues anyway.
        if (!string.IsNullOrEmpty(userId))
        {
            try
            {
                var swLogin = Stopwatch.StartNew();
                var customerInfo = await _revenueCatBilling.Login(userId);
                swLogin.Stop();
                Debug.WriteLine($"[PAYWALL] RC login OK userId={userId} ms={swLogin.ElapsedMilliseconds} activeEntitlements={customerInfo?.Entitlements?.Count(e => e.IsActive) ?? 0} total={customerInfo?.Entitlements?.Count ?? 0}");
            }
            catch (Exception e)
            {
                Tel("paywall_rc_login_failed", ("error_type", e.GetType().Name));
            }
        }

        // Removing before adding keeps exactly one subscription from this instance, however often
        // the paywall is shown.
        _revenueCatBilling.CustomerInfoUpdated -= OnCustomerInfoUpdated;
        _revenueCatBilling.CustomerInfoUpdated += OnCustomerInfoUpdated;

        // Fills the same price map as PopulatePriceMapAsync and traces how many offerings and
        // packages were found. A failure here does not stop presentation.
        try
        {
            var offerings = await _revenueCatBilling.GetOfferings();
            foreach (var o2 in offerings)
                foreach (var p2 in o2.AvailablePackages)
                {
                    string? s2 = p2.Product?.Sku;
                    if (!string.IsNullOrEmpty(s2))
                        _priceBySku[s2] = (
                            (double)(p2.Product?.Pricing?.Price ?? 0),
                            p2.Product?.Pricing?.CurrencyCode ?? string.Empty
                        );
                }
            var def = offerings.FirstOrDefault(o => o.Identifier == "default");
            var cur = offerings.FirstOrDefault(o => o.IsCurrent);
            Trace.WriteLine($"[PAYWALL] offerings={offerings.Count} default={(def is null ? "YOK" : def.AvailablePackages.Count + " paket")} current={cur?.Identifier ?? "-"}");
        }
        catch (Exception e)
        {
            Trace.WriteLine($"[PAYWALL] offerings okunamadi: {e.GetType().Name}");
        }

        // Readiness is checked again just before presenting. If it fails this time, the method
        // returns without showing the unavailable notice.
        var rcReady = await EnsureRevenueCatReadyAsync("subscription");
        if (!rcReady)
        {
            Trace.WriteLine("[PAYWALL] RevenueCat sunumdan once hazir degil -> paywall acilmadi");
            return;
        }

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Short main-thread pause before the native paywall is presented.
            await Task.Delay(350);
            ApplyPaywallLanguage();
            try
            {
                Trace.WriteLine("[PAYWALL] RevenueCat paywall sunuluyor (offering=default)");
                _revenueCatPaywall.PresentPaywall("default", true);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[PAYWALL] paywall sunulamadi: " + e.GetType().Name);
                Tel("paywall_present_failed", ("kind", "subscription"), ("error_type", e.GetType().Name));
            }
        });
    }

    /// <summary>
    /// Ignores updates with no active entitlement. The first update with one marks the purchase
    /// handled, unsubscribes and starts completion polling on the main thread.
    /// </summary>
    private void OnCustomerInfoUpdated(object? sender, CustomerInfoDto? info)
    {
        var activeCount = info?.Entitlements?.Count(e => e.IsActive) ?? 0;
        Debug.WriteLine($"[PAYWALL] CustomerInfoUpdated tetiklendi activeEntitlements={activeCount} total={info?.Entitlements?.Count ?? 0} _purchaseHandled={_purchaseHandled} _pollingActive={_pollingActive}");
        if (activeCount == 0) return;   // henuz aktif degil; yine dinliyoruz
        if (_purchaseHandled) return;   // zaten akisi baslatti
        _purchaseHandled = true;
        _revenueCatBilling.CustomerInfoUpdated -= OnCustomerInfoUpdated;
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await StartCompletionPollingAsync();
        });
    }

    /// <summary>
    /// Raises PurchaseProcessingStarted, then asks the auth service to complete the paywall up to
    /// 60 times. The first success raises PaywallCompleted; running out of attempts raises
    /// PaywallDismissed. The finally block always clears the polling flag.
    /// </summary>
    private async Task StartCompletionPollingAsync()
    {
        if (_pollingActive) return;
        _pollingActive = true;

        try
        {
            try { PurchaseProcessingStarted?.Invoke(this, EventArgs.Empty); } catch { }
            for (int attempt = 1; attempt <= PollMaxAttempts; attempt++)
            {
                try
                {
                    // A throwing check counts the same as an unfinished one and the loop keeps
                    // going.
                    if (await _authService.CheckAndCompletePaywallAsync())
                    {
                        PaywallCompleted?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                }
                catch (Exception)
                {
                }
                // Breaking after the last attempt avoids a pointless final 3 s wait.
                if (attempt >= PollMaxAttempts) break;
                await Task.Delay(PollDelayMs);
            }
            Tel("paywall_completion_timeout", ("attempts", PollMaxAttempts), ("delay_ms", PollDelayMs));
            PaywallDismissed?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            _pollingActive = false;
        }
    }

    /// <summary>
    /// A tracked page counts as open only while the window's root page is the one it was pushed
    /// onto and its modal stack still holds the page. Any other state clears the stale references.
    /// </summary>
    private bool IsServerPaywallOpen()
    {
        var tracked = _openServerPaywallPage;
        if (tracked is null) return false;

        var currentRoot = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        if (!ReferenceEquals(currentRoot, _serverPaywallHostRoot))
        {
            ClearServerPaywallRef();
            return false;
        }

        if (currentRoot is not null && currentRoot.Navigation.ModalStack.Contains(tracked))
            return true;

        ClearServerPaywallRef();
        return false;
    }

    private void ClearServerPaywallRef()
    {
        _openServerPaywallPage = null;
        _serverPaywallHostRoot = null;
    }

    /// <summary>
    /// Opens at most one server paywall: it fetches a signed subscription or credits URL, pushes it
    /// as a modal and forwards the page's completion or dismissal.
    /// </summary>
    private async Task ShowServerPaywallAsync(bool isSubscription, string? targetPlan = null)
    {
        if (_serverPaywallOpening || IsServerPaywallOpen())
        {
            Tel("paywall_open_suppressed", ("kind", isSubscription ? "subscribe" : "credits"));
            return;
        }
        _serverPaywallOpening = true;
        try
        {
            try
            {
                var response = isSubscription
                    ? await _authService.GetSubscriptionPaywallUrlAsync(targetPlan)
                    : await _authService.GetCreditsPaywallUrlAsync();

                // Telemetry tells a server rejection ("not-success") apart from a success with no
                // URL ("empty-url").
                if (!response.Success || string.IsNullOrEmpty(response.PaywallUrl))
                {
                    Tel("paywall_signed_url_failed", ("kind", isSubscription ? "subscribe" : "credits"), ("reason", response.Success ? "empty-url" : "not-success"), ("server_msg", TrimMsg(response.Message)));
                    return;
                }

                var page = new PaywallWebViewPage(response.PaywallUrl, _authService, _telemetry);

                // Both handlers clear the tracking before forwarding, so the next
                // ShowServerPaywallAsync call is not suppressed.
                page.PaywallCompleted += (s, e) => { ClearServerPaywallRef(); PaywallCompleted?.Invoke(this, EventArgs.Empty); };
                page.PaywallDismissed += (s, e) => { ClearServerPaywallRef(); PaywallDismissed?.Invoke(this, EventArgs.Empty); };

                var mainPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
                // The page is tracked before the push so overlapping checks see it as open.
                // Without a root page nothing is pushed and nothing is tracked.
                if (mainPage != null)
                {
                    _openServerPaywallPage = page;
                    _serverPaywallHostRoot = mainPage;
                    await mainPage.Navigation.PushModalAsync(page, animated: false);
                }
            }
            catch (Exception e)
            {
                ClearServerPaywallRef();
                Tel("paywall_signed_url_failed", ("kind", isSubscription ? "subscribe" : "credits"), ("reason", "exception"), ("error_type", e.GetType().Name));
            }
        }
        finally
        {
            // Cleared on every exit path, including early returns and exceptions, so later opens
            // are never blocked for good.
            _serverPaywallOpening = false;
        }
    }
}
