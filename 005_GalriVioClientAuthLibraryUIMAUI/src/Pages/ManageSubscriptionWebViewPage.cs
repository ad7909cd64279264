using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using Microsoft.Maui.Controls;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Pages
{
    /// <summary>
    /// In-app WebView for managing a RevenueCat-billed subscription. Intercepts navigation to a
    /// sentinel URL (store cancel or store refund) and hands the request to a native handler
    /// instead of loading the sentinel page.
    /// </summary>
    public class ManageSubscriptionWebViewPage : ContentPage
    {
        /// <summary>Sentinel substrings the portal redirects to for store-billed cancel/refund.</summary>
        public const string StoreCancelSentinel = "/paywall/manage/store-cancel";
        /// <summary>
        /// Both sentinels are matched as case-insensitive substrings anywhere in the URL, including
        /// the query string.
        /// </summary>
        public const string StoreRefundSentinel = "/paywall/manage/store-refund";

        private readonly WebView _webView;
        private readonly Func<StoreSentinelInfo, Task> _onStoreCancelRequested;
        private readonly Func<StoreSentinelInfo, Task> _onStoreRefundRequested;
        /// <summary>
        /// True while a sentinel is being dispatched. Sentinel navigations that arrive meanwhile
        /// are cancelled and dropped, not queued.
        /// </summary>
        private bool _handled;

        /// <param name="url">The portal URL to open.</param>
        /// <param name="onStoreCancelRequested">
        /// Called when the portal hits the store-cancel sentinel; receives the gateway/store/
        /// subscriptionId read from the sentinel query string.
        /// </param>
        /// <param name="onStoreRefundRequested">Same, for the store-refund sentinel.</param>
        public ManageSubscriptionWebViewPage(
            string url,
            Func<StoreSentinelInfo, Task> onStoreCancelRequested,
            Func<StoreSentinelInfo, Task> onStoreRefundRequested)
        {
            _onStoreCancelRequested = onStoreCancelRequested;
            _onStoreRefundRequested = onStoreRefundRequested;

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
            header.Add(closeButton, 1, 0);

            _webView = new WebView
            {
                BackgroundColor = Colors.White,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = new UrlWebViewSource { Url = url }
            };
            _webView.Navigating += OnWebViewNavigating;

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

        private async void OnWebViewNavigating(object? sender, WebNavigatingEventArgs e)
        {
            var url = e.Url;
            bool isCancel = url.Contains(StoreCancelSentinel, StringComparison.OrdinalIgnoreCase);
            bool isRefund = url.Contains(StoreRefundSentinel, StringComparison.OrdinalIgnoreCase);

            // Navigations that are not sentinels load normally.
            if (!isCancel && !isRefund)
                return;

            // Stop the WebView from loading the sentinel; the native handler takes over.
            e.Cancel = true;

            // Prevents a second dispatch while one is still running.
            if (_handled)
                return;
            // Set before the first await. This async void handler runs synchronously up to the
            // await, so a re-entrant Navigating event already sees true.
            _handled = true;

            var info = ParseSentinel(url);

            // Only RevenueCat-billed records are dispatched to the native handler; others are ignored.
            if (string.Equals(info.Gateway, "revenuecat", StringComparison.OrdinalIgnoreCase))
            {
                // If a URL contains both sentinels, refund wins.
                var handler = isRefund ? _onStoreRefundRequested : _onStoreCancelRequested;
                try
                {
                    await handler(info);
                }
                catch
                {
                    // Handler failures are ignored.
                }
            }

            // Also reached when the gateway is ignored or the handler throws, so a later sentinel
            // can dispatch again.
            _handled = false;
        }

        /// <summary>Parse gateway/store/subscriptionId off the sentinel URL's query string.</summary>
        private static StoreSentinelInfo ParseSentinel(string url)
        {
            string? gateway = null, store = null, subscriptionId = null;
            var qIndex = url.IndexOf('?');
            // A URL ending in "?" or with no "?" yields all-null fields. Example:
            // "…/store-cancel?gateway=RevenueCat&store=x&subscriptionId=42" gives ("RevenueCat",
            // "x", "42").
            if (qIndex >= 0 && qIndex < url.Length - 1)
            {
                foreach (var part in url[(qIndex + 1)..].Split('&'))
                {
                    // Splits on the first '=' only, so values may contain '='. Parts without '='
                    // are skipped. For a repeated key, the last value wins.
                    var kv = part.Split('=', 2);
                    if (kv.Length != 2) continue;
                    var key = Uri.UnescapeDataString(kv[0]);
                    var val = Uri.UnescapeDataString(kv[1]);
                    // Keys are case-insensitive, so "subscriptionId" and "SUBSCRIPTIONID" both
                    // match.
                    switch (key.ToLowerInvariant())
                    {
                        case "gateway": gateway = val; break;
                        case "store": store = val; break;
                        case "subscriptionid": subscriptionId = val; break;
                    }
                }
            }
            return new StoreSentinelInfo(gateway, store, subscriptionId);
        }

        private async void OnCloseClicked(object? sender, EventArgs e) => await CloseAsync();

        protected override bool OnBackButtonPressed()
        {
            // Handled here so the page closes only through CloseAsync. No sentinel handler is
            // invoked on close.
            _ = CloseAsync();
            return true;
        }

        private Task CloseAsync()
        {
            return MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (Navigation.ModalStack.Count > 0)
                    await Navigation.PopModalAsync(animated: false);
            });
        }
    }
}
