using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Pages
{
    /// <summary>
    /// Generic in-app browser: dark header with a title and close button above a WebView showing the given URL.
    /// </summary>
    public class InAppWebViewPage : ContentPage
    {
        private readonly WebView _webView;
        /// <summary>
        /// Continuations run asynchronously, so code awaiting Closed does not run inline inside
        /// TrySetResult while the main thread is still in OnDisappearing or CloseAsync.
        /// </summary>
        private readonly TaskCompletionSource _closed = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public InAppWebViewPage(string url, string title = "GalriVio")
        {
            BackgroundColor = Color.FromArgb("#0d0b1a");

            // iOS: keep the header clear of the status bar.
            On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>().SetUseSafeArea(true);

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
                Text = title,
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

            _webView = new WebView
            {
                BackgroundColor = Colors.White,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = new UrlWebViewSource { Url = url }
            };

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

        /// <summary>
        /// Task that completes when this page closes, via BACK, the header close button, or when it
        /// leaves the modal stack.
        /// </summary>
        public Task Closed => _closed.Task;

        /// <summary>
        /// Pushes a new in-app WebView as a modal on the main thread and waits until it is closed.
        /// Does nothing if there is no window page to push onto.
        /// </summary>
        public static async Task ShowAsync(string url, string title = "GalriVio")
        {
            // Only the push runs on the main thread. Closed is awaited outside this lambda, so the
            // UI thread is not held while the page is open.
            var inApp = await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Uses the first window only. With no window or no page, ShowAsync returns at once
                // without showing anything.
                var mainWindow = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
                if (mainWindow is null)
                    return null;

                var page = new InAppWebViewPage(url, title);
                await mainWindow.Navigation.PushModalAsync(page, animated: false);
                return page;
            });

            if (inApp is not null)
                await inApp.Closed;
        }

        protected override void OnDisappearing()
        {
            // Resolves Closed however the page leaves the modal stack, not just through its own
            // close paths.
            base.OnDisappearing();
            // Guard against stray disappear events for a covered/backgrounded page; only resolve if we're truly gone.
            if (!Navigation.ModalStack.Contains(this))
                _closed.TrySetResult();
        }

        private async void OnCloseClicked(object sender, EventArgs e) => await CloseAsync();

        protected override bool OnBackButtonPressed()
        {
            // Run close asynchronously so the Android back-press isn't blocked synchronously
            _ = CloseAsync();
            // Returning true means the close happens only through CloseAsync, so Closed is
            // resolved on that path too.
            return true; // handled - suppress the platform's default pop-modal
        }

        /// <summary>
        /// Pops the top modal if there is one, then resolves <see cref="Closed"/>, all on the main thread.
        /// </summary>
        private Task CloseAsync()
        {
            return MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Skips the pop when the modal stack is empty. Closed is still resolved.
                if (Navigation.ModalStack.Count > 0)
                    await Navigation.PopModalAsync(animated: false);

                // TrySetResult, because OnDisappearing may already have resolved the task. A
                // second call does nothing.
                _closed.TrySetResult();
            });
        }
    }
}
