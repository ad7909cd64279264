/*
 * Shows an OAuth authorize URL in an embedded WebView and catches the redirect to the app's
 * callback scheme. When the WebView gets its platform handler, the page clears cookies where it
 * can and then loads the URL. A callback-scheme navigation is passed to
 * AuthService.HandleOAuthCallback and the modal closes shortly after. The close button and back
 * press report a null callback. Every close path goes through CloseModal, which pops this modal at
 * most once.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using Microsoft.Maui.Controls;
using Microsoft.Web.WebView2.Core;
using WebView2 = Microsoft.UI.Xaml.Controls.WebView2;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Pages
{
    public class OAuthWebViewPage : ContentPage
    {
        private readonly WebView _webView;
        private readonly string _authorizeUrl;
        private readonly IAuthService? _authService;
        /// <summary>
        /// Set by the first CloseModal call, so the login event, delayed close, close button and
        /// back press can't pop twice.
        /// </summary>
        private bool _closed;

        private static string CallbackScheme => OAuthCallback.SchemePrefix;

        public OAuthWebViewPage(string authorizeUrl, IAuthService? authService = null)
        {
            _authorizeUrl = authorizeUrl;
            _authService = authService;

            // Unsubscribed inside CloseModal's main-thread work.
            if (_authService != null)
            {
                _authService.LoginStatusChanged += OnLoginStatusChanged;
            }

            BackgroundColor = Color.FromArgb("#0d0b1a");

            var closeButton = new Button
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
            closeButton.Clicked += OnCloseClicked;

            var titleLabel = new Label
            {
                Text = LocalizationService.GetValue("LoginWithGalriVio", "Auth"),
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#e6e0f3"),
                VerticalOptions = LayoutOptions.Center
            };

            var header = new Grid
            {
                Padding = new Thickness(20, 16),
                BackgroundColor = Color.FromArgb("#1a1730"),
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            header.Add(titleLabel, 0, 0);
            header.Add(closeButton, 1, 0);
            
            // Source is left unset here. The URL is only loaded from ClearCookiesAndNavigate, once
            // a platform handler exists, so cookies can be cleared before the first request.
            _webView = new WebView
            {
                BackgroundColor = Colors.White,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            _webView.Navigating += OnWebViewNavigating;
            _webView.HandlerChanged += OnWebViewHandlerChanged;

            var layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star)
                }
            };
            layout.Add(header, 0, 0);
            layout.Add(_webView, 0, 1);

            Content = layout;
        }

        private void OnWebViewNavigating(object? sender, WebNavigatingEventArgs e)
        {
            var url = e.Url;

            // Only callback-scheme URLs are intercepted, compared case-insensitively. The
            // authorize page and its redirects load normally.
            if (!url.StartsWith(CallbackScheme, StringComparison.OrdinalIgnoreCase))
                return;

            // Stop loading the callback URL.
            e.Cancel = true;
            // Detaching means a later callback-scheme navigation is not passed to
            // HandleOAuthCallback a second time.
            _webView.Navigating -= OnWebViewNavigating;

            // Hand the intercepted callback to the auth service.
            AuthService.HandleOAuthCallback(url, "embedded-webview");

            // Close the modal after a 150ms delay to let WebView unload
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(150), CloseModal);
        }

        /// <summary>
        /// A true status closes the page. A false status leaves it open.
        /// </summary>
        private void OnLoginStatusChanged(object? sender, bool isLoggedIn)
        {
            if (isLoggedIn)
            {
                CloseModal();
            }
        }

        private void CloseModal()
        {
            if (_closed)
                return;
            _closed = true;

            // The pop is queued on the main thread, so CloseModal returns at once from whichever
            // thread calls it.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (_authService != null)
                {
                    _authService.LoginStatusChanged -= OnLoginStatusChanged;
                }

                try
                {
                    // If this page's Navigation is null, it falls back to the first window's page.
                    var nav = Navigation ?? Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation;
                    // Pops only while this page is on the modal stack, so a different modal is
                    // never removed.
                    if (nav != null && nav.ModalStack.Contains(this))
                    {
                        await nav.PopModalAsync(animated: false);
                    }
                }
                catch
                {
                    // Ignore popping errors on close
                }
            });
        }

        /// <summary>
        /// Passing null tells the auth service the flow ended without a callback URL.
        /// </summary>
        private void OnCloseClicked(object? sender, EventArgs e)
        {
            // User aborted the OAuth flow — fail the pending login rather than waiting forever.
            AuthService.HandleOAuthCallback(null, "embedded-webview-closed");
            CloseModal();
        }

        protected override bool OnBackButtonPressed()
        {
            AuthService.HandleOAuthCallback(null, "embedded-webview-back");
            CloseModal();
            return true; // suppress platform back button popping this modal sync
        }

        private void OnWebViewHandlerChanged(object? sender, EventArgs e)
        {
            // Each handler change runs the clear-and-load sequence again.
            ClearCookiesAndNavigate();
        }

        private void ClearCookiesAndNavigate()
        {
            // Cookies are cleared only when the platform view is a WebView2. Elsewhere the
            // authorize URL loads with whatever cookies already exist.
            if (_webView.Handler?.PlatformView is WebView2 webView2)
            {
                // CoreWebView2 is usable only after EnsureCoreWebView2Async completes. Its
                // continuation is not bound to the UI thread, so the work is sent back to the main
                // thread.
                webView2.EnsureCoreWebView2Async().AsTask().ContinueWith(_ =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var core = webView2.CoreWebView2;
                            if (core != null)
                            {
                                core.CookieManager.DeleteAllCookies();
                                _webView.Source = new UrlWebViewSource { Url = _authorizeUrl };
                            }
                        }
                        catch
                        {
                            // If clearing fails, the authorize URL still loads so login can go on.
                            _webView.Source = new UrlWebViewSource { Url = _authorizeUrl };
                        }
                    });
                });
            }
            else
            {
                _webView.Source = new UrlWebViewSource { Url = _authorizeUrl };
            }
        }
    }
}
