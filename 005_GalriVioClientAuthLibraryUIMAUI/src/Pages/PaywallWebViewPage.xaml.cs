/*
 * Shows a hosted paywall full-screen in a modal with a header and close button, and turns its
 * outcome into PaywallCompleted or PaywallDismissed. A navigation whose URL contains "/success",
 * the close button and the back button all lead into CheckPaywallAndCloseAsync. That method asks
 * the auth service whether the paywall was completed, pops the modal and raises one event. When
 * the native view is WebView2, handlers attached once its core is ready retry a failed load once,
 * recover from renderer failures up to a cap, and send same-domain pop-up links to the system
 * browser. ScheduleRecovery reads the flags those handlers set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Web.WebView2.Core;
using WebView2 = Microsoft.UI.Xaml.Controls.WebView2;
namespace GalriVio.Client.AuthLibrary.UI.MAUI.Pages;

public class PaywallWebViewPage : ContentPage
{
    private readonly WebView _webView;
    private readonly string _paywallUrl;
    private readonly string _paywallHost;
    private readonly IAuthService _authService;
    private readonly IAppTelemetry? _telemetry;
    /// <summary>
    /// Sends the name as an event and as a log with attributes. It does nothing without telemetry,
    /// and swallows any telemetry exception so reporting cannot break the page flow.
    /// </summary>
    private void Tel(string evt, params (string, object?)[] attrs)
    {
        if (_telemetry is null) return;
        try { _telemetry.Event(evt); _telemetry.Log(evt, attrs); } catch { }
    }
    /// <summary>
    /// Set when the first failed-load retry is scheduled and never cleared, so each page instance
    /// retries a failed load at most once.
    /// </summary>
    private bool _navRetried;
    /// <summary>
    /// Keeps the native handlers from being attached twice if HandlerChanged fires again.
    /// </summary>
    private bool _platformHooked;
    private bool _everCommitted;   // at least one navigation completed successfully
    private bool _escapeLinkUsed;  // a link was opened in the system browser
    private string? _lastWebErrorStatus;
    // Cap on renderer recoveries so a repeatedly failing renderer doesn't loop.
    private int _rendererRecoveries;
    private const int MaxRendererRecoveries = 2;
    // An unresponsive renderer is only recovered after several reports close together;
    // reports further apart than the window reset the counter.
    private const int MinUnresponsiveBeforeRecovery = 3;
    private static readonly TimeSpan UnresponsiveWindow = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Number of unresponsive reports in the current run and when the last one arrived; both are
    /// cleared after a recovery.
    /// </summary>
    private int _unresponsiveCount;
    private DateTime _lastUnresponsiveUtc;
    private const int NavRetryDelayMs = 1500;
    /// <summary>
    /// One of these two events is raised per close, after the modal pop is attempted.
    /// </summary>
    public event EventHandler? PaywallCompleted;
    public event EventHandler? PaywallDismissed;

    public PaywallWebViewPage(string paywallUrl, IAuthService authService, IAppTelemetry? telemetry = null)
    {
        _paywallUrl = paywallUrl;
        // If the URL is not absolute the host stays empty, and IsOwnPaywallHost then returns false
        // for every link, so no pop-up link is sent to the system browser.
        _paywallHost = Uri.TryCreate(paywallUrl, UriKind.Absolute, out var u) ? u.Host : string.Empty;
        _authService = authService;
        _telemetry = telemetry;
        BackgroundColor = Color.FromArgb("#0d0b1a");

        var closeBtn = new Button
        {
            Text = "✕",
            FontSize = 18,
            TextColor = Colors.White,
            BackgroundColor = Color.FromArgb("#1a1730"),
            WidthRequest = 40,
            HeightRequest = 40,
            CornerRadius = 8,
            Padding = 0,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center
        };
        closeBtn.Clicked += OnCloseClicked;

        var titleLabel = new Label
        {
            Text = "GalriVio",
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#e6e0f3"),
            VerticalOptions = LayoutOptions.Center
        };

        var header = new Grid
        {
            Padding = new Thickness(20, 16),
            BackgroundColor = Color.FromArgb("#1a1730"),
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        header.Add(titleLabel, 0, 0);
        header.Add(closeBtn, 1, 0);

        _webView = new WebView
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            Source = new UrlWebViewSource { Url = _paywallUrl }
        };
        _webView.Navigating += OnWebViewNavigating;
        _webView.Navigated += OnWebViewNavigated;
        // The native view only exists once the handler is set, so the WebView2-specific hooks are
        // attached from here.
        _webView.HandlerChanged += OnWebViewHandlerChanged;

        var bodyGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            },
        };
        bodyGrid.Add(header, 0, 0);
        bodyGrid.Add(_webView, 0, 1);

        Content = bodyGrid;
    }

    private async void OnWebViewNavigating(object? sender, WebNavigatingEventArgs e)
    {
        // Only listen for /success redirect. Cancel path closes via close button or back button.
        if (e.Url.Contains("/success", StringComparison.OrdinalIgnoreCase))
        {
            // The match is case-insensitive and can hit anywhere in the URL, including the query.
            // The navigation itself is not cancelled; the close flow pops the page.
            Tel("stripe_checkout_success_redirect", ("logged_in", (object)_authService.IsLoggedin));
            await CheckPaywallAndCloseAsync(isSuccessUrl: true);
        }
    }

    private async void OnCloseClicked(object? sender, EventArgs e)
    {
        await CheckPaywallAndCloseAsync(isSuccessUrl: false);
    }

    protected override bool OnBackButtonPressed()
    {
        // The close runs without being awaited. Returning true consumes the back press, so the
        // system does not pop the modal before the check finishes.
        _ = CheckPaywallAndCloseAsync(isSuccessUrl: false);
        return true;
    }

    private bool _isCheckingPaywall;

    /// <summary>
    /// Checks paywall status when closing the WebView, closes the modal and notifies the upper layer.
    /// Logged-in users get their user info refreshed and count as completed only when the /success URL was reached;
    /// users who are not logged in go through the anonymous paywall completion check.
    /// </summary>
    private async Task CheckPaywallAndCloseAsync(bool isSuccessUrl)
    {
        // The guard is set and never cleared, so only the first trigger (success redirect, close
        // or back) runs the check and later triggers are ignored. ScheduleRecovery also stops
        // acting once it is set.
        if (_isCheckingPaywall) return;
        _isCheckingPaywall = true;
        try
        {
            bool completed;
            // For a logged-in user the refresh result is not consulted, so one who pays but closes
            // with ✕ before the redirect gets completed = false. For an anonymous user
            // isSuccessUrl is ignored and the auth service's answer alone decides.
            if (_authService.IsLoggedin)
            {
                await _authService.RefreshUserInfoAsync();
                completed = isSuccessUrl;
            }
            else
            {
                // Non-logged-in user: check anonymous paywall status
                completed = await _authService.CheckAndCompletePaywallAsync();
            }

            if (_escapeLinkUsed)
            {
                Tel("paywall_closed_after_escape_link", ("completed", (object)completed), ("logged_in", (object)_authService.IsLoggedin));
            }

            // The pop and the event are posted to the main thread. A failed pop is swallowed, so
            // the event is still raised.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try { await Navigation.PopModalAsync(animated: false); } catch { }

                if (completed)
                    PaywallCompleted?.Invoke(this, EventArgs.Empty);
                else
                    PaywallDismissed?.Invoke(this, EventArgs.Empty);
            });
        }
        catch (Exception ex)
        {
            // Any exception (network error/parse error) falls back to "dismissed" to avoid page getting stuck unable to close
            Tel("stripe_checkout_completion_failed", ("error_type", ex.GetType().Name), ("after_success_url", isSuccessUrl));
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try { await Navigation.PopModalAsync(animated: false); } catch { }
                PaywallDismissed?.Invoke(this, EventArgs.Empty);
            });
        }
    }



    private void OnWebViewNavigated(object? sender, WebNavigatedEventArgs e)
    {
    }

    /// <summary>
    /// Attaches NavigationCompleted, ProcessFailed and NewWindowRequested handlers on the native
    /// WebView2 once its core is available. A failed navigation is retried once; renderer failures
    /// trigger a capped recovery.
    /// </summary>
        private void OnWebViewHandlerChanged(object? sender, EventArgs e)
    {
        if (_platformHooked) return;
        object? platform = ((Microsoft.Maui.IElementHandler?)_webView.Handler)?.PlatformView;
        // Only a WebView2 platform view is hooked. Otherwise the method returns with
        // _platformHooked still false, and none of the retry, recovery or link handling applies.
        if (platform is not WebView2 wv2) return;
        _platformHooked = true;
        // The continuation may run off the UI thread, so attaching the handlers is posted to the
        // main thread. If core creation faulted, only telemetry is sent and no handlers are
        // attached.
        _ = wv2.EnsureCoreWebView2Async().AsTask().ContinueWith(t =>
        {
            // CoreWebView2 acquisition failure path — report it instead of failing silently.
            if (t.IsFaulted)
            {
                var ex = t.Exception?.GetBaseException();
                Tel("paywall_webview_init_failed", ("error_type", ex?.GetType().Name ?? "Unknown"));
                return;
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var core = wv2.CoreWebView2; if (core is null) return;
                    core.NavigationCompleted += (cs, ce) => { try {
                        // A successful navigation marks the page as committed, which makes later
                        // recoveries call Reload instead of resetting Source.
                        if (ce.IsSuccess) { _everCommitted = true; _lastWebErrorStatus = null; return; }
                    _lastWebErrorStatus = ce.WebErrorStatus.ToString();
                    var src = core.Source;
                    // A failure while the current source is a /success URL is ignored; the
                    // Navigating handler has already started the close flow for that URL.
                    if (!string.IsNullOrEmpty(src) && src.Contains("/success", StringComparison.OrdinalIgnoreCase)) return;
                    var result = ce.WebErrorStatus == CoreWebView2WebErrorStatus.Timeout ? "Timeout" : "Failure";
                    Tel("stripe_checkout_load_failed", ("result", result), ("web_error", _lastWebErrorStatus));
                        // Every failure is reported, but only the first one schedules a retry.
                        if (_navRetried) return;
                        _navRetried = true;
                        Tel("paywall_webview_nav_retry", ("result", result), ("ever_committed", (object)_everCommitted), ("web_error", _lastWebErrorStatus));
                        ScheduleRecovery(NavRetryDelayMs);
                    } catch { } };
                    // Renderer exit → recover; unresponsive renderer → recover only after repeated
                    // reports within the window. Recoveries are capped.
                    core.ProcessFailed += (cs, ce) => { try {
                        var kind = ce.ProcessFailedKind;
                        if (kind == CoreWebView2ProcessFailedKind.RenderProcessUnresponsive)
                        {
                            var now = DateTime.UtcNow;
                            // Example: reports at 0 s, 4 s and 9 s reach a count of 3 and trigger
                            // recovery, while a report 12 s after the previous one resets the
                            // count and leaves it at 1.
                            if (now - _lastUnresponsiveUtc > UnresponsiveWindow) _unresponsiveCount = 0;
                            _lastUnresponsiveUtc = now;
                            _unresponsiveCount++;
                        }
                        Tel("paywall_webview_process_failed", ("kind", kind.ToString()), ("reason", ce.Reason.ToString()), ("exit_code", ce.ExitCode), ("recoveries", _rendererRecoveries), ("unresponsive_count", _unresponsiveCount));
                        var recover = kind switch
                        {
                            CoreWebView2ProcessFailedKind.RenderProcessExited => true,
                            CoreWebView2ProcessFailedKind.RenderProcessUnresponsive => _unresponsiveCount >= MinUnresponsiveBeforeRecovery,
                            _ => false,
                        };
                        if (!recover) return;
                        // After two recoveries, further failures are only reported and the
                        // renderer is left as is.
                        if (_rendererRecoveries >= MaxRendererRecoveries)
                        {
                            return;
                        }
                        _rendererRecoveries++;
                        // Clearing the tally means a fresh run of three close reports is needed
                        // before another unresponsive-renderer recovery.
                        _unresponsiveCount = 0;
                        _lastUnresponsiveUtc = default;
                        ScheduleRecovery(0);
                    } catch { } };
                    core.NewWindowRequested += (cs, ce) => { try {
                        var surl = ce.Uri;
                        if (string.IsNullOrEmpty(surl)) return;
                        if (!IsOwnPaywallHost(surl)) { Tel("paywall_new_window_kept_inapp"); return; } // other domain — WebView handles it
                        // Marking the request handled stops WebView2 from opening its own window.
                        // The link opens in the system browser, and the flag feeds the close-time
                        // telemetry.
                        ce.Handled = true;
                        _escapeLinkUsed = true;
                        Tel("paywall_escape_link_opened");
                        _ = Launcher.OpenAsync(surl);
                    } catch { } };
                }
                catch { }
            });
        });
    }

    /// <summary>
    /// Whether the link belongs to the paywall's own host, comparing the registrable domain
    /// (last two host labels). Such links are opened in the system browser.
    /// </summary>
    private bool IsOwnPaywallHost(string uri)
    {
        static string Registrable(string host)
        {
            if (string.IsNullOrEmpty(host)) return string.Empty;
            var labels = host.Split('.');
            // Example: host "pay.x.y" yields "x.y", so a link to "checkout.x.y" matches; a host
            // with one or two labels is returned unchanged.
            if (labels.Length > 2) return $"{labels[^2]}.{labels[^1]}";
            return host;
        }
        if (string.IsNullOrEmpty(_paywallHost)) return false;
        // Relative or malformed URIs never count as own-host links.
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var u)) return false;
        var own = Registrable(_paywallHost);
        var target = Registrable(u.Host);
        return own.Length > 0 && string.Equals(own, target, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Deferred recovery action. Top-of-function checks:
    ///  - _isCheckingPaywall — the paywall is already being closed, don't steal the flow
    ///  - This page is still in the modal stack — user may have closed it in the meantime
    /// Reloads the current content once a navigation has succeeded; otherwise assigns the
    /// paywall URL again.
    /// </summary>
    private void ScheduleRecovery(int delayMs)
    {
        // Even with a delay of 0 the action is queued on the dispatcher, so it runs after the
        // current WebView2 event handler returns.
        Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(delayMs), () =>
        {
            if (_isCheckingPaywall) return;
            if (Navigation is null || !Navigation.ModalStack.Contains(this)) return;
            try {
                // Reload repeats the page that was last loaded; before any success, reassigning
                // Source starts again from the paywall URL. Any exception here is swallowed.
                if (_everCommitted) _webView.Reload();
                else _webView.Source = new UrlWebViewSource { Url = _paywallUrl };
            } catch { }
        });
    }
}
