/*
 * Shell that hides the back button on each page it navigates to, through a Navigated handler added
 * in its constructor. When a navigation lands on a location whose text contains "Home", window
 * size tracking starts and resize events go to a handler that queues work on the main thread.
 */
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Pages;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI;

public partial class AppShell : Shell
{
    private bool _initialRedirectDone;
    /// <summary>
    /// Shared by all instances and incremented atomically, so constructions running at the same
    /// time are each counted.
    /// </summary>
    private static int _ctorCounter;

    public AppShell()
    {
        Interlocked.Increment(ref _ctorCounter);
        InitializeComponent();

        RegisterRoutes();

        Navigated += (_, e) =>
        {
            // Runs after each navigation, when CurrentPage is the page just shown, so that page's
            // back button is hidden.
            if (e.Current != null)
                SetBackButtonBehavior(
                    CurrentPage,
                    new BackButtonBehavior { IsVisible = false }
                );
        };
    }

    private void RegisterRoutes()
    {
    }

    private void OnWindowSizeChanged(object? sender, WindowSizeChangedEventArgs e)
    {
        // Force responsive update when window resizes
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ForceResponsiveUpdate(e.Width, e.Height);
        });
    }

    private void ForceResponsiveUpdate(double width, double height)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(10);
        });
    }

    private void OnNavigated(object? sender, ShellNavigatedEventArgs e)
    {
        if (!_initialRedirectDone)
        {
            _initialRedirectDone = true;

            MainThread.BeginInvokeOnMainThread(() => { });
        }

        // This is a case-sensitive substring test on the route text, so any route containing
        // "Home" matches.
        if (e.Current is not null && e.Current.Location.OriginalString.Contains("Home"))
        {
            // Initialize window size tracking
            WindowHelper.Initialize();

            // Listen for window resize
            WindowHelper.WindowSizeChanged += OnWindowSizeChanged;
        }
    }
}
