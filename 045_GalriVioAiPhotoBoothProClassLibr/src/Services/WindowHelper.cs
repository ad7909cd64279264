/*
 * Tracks the app window's size and republishes it through the static WindowSizeChanged event.
 * Initialize subscribes to display-info changes and to the SizeChanged event of the current
 * window, stores a starting size, and raises one event on the main thread after a short delay.
 * Both handlers re-measure through GetWindowSize and forward only positive sizes. GetWindowSize
 * tries the native WinUI bounds first, then the MAUI window, then the main display scaled by
 * density. Cleanup removes both subscriptions so that Initialize can run again.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;

public static class WindowHelper
{
    private static double _lastWidth;
    private static double _lastHeight;
    private static bool _isInitialized;
    private static Microsoft.Maui.Controls.Window _trackedWindow;

    public static event EventHandler<WindowSizeChangedEventArgs> WindowSizeChanged;

    public static void Initialize()
    {
        // Repeated calls do nothing, so the handlers are never subscribed twice; Cleanup resets
        // the flag.
        if (_isInitialized) return;
        _isInitialized = true;

        // Use MAUI's DeviceDisplay for cross-platform size detection
        DeviceDisplay.MainDisplayInfoChanged += OnDisplayInfoChanged;

        // Only the window that exists at this moment is tracked; if there is none yet, only
        // display changes trigger updates.
        _trackedWindow = GetCurrentWindow();
        if (_trackedWindow != null)
        {
            _trackedWindow.SizeChanged += OnWindowSizeChanged;
        }

        var (width, height) = GetWindowSize();
        _lastWidth = width;
        _lastHeight = height;

        // Fire initial size
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // After a 100 ms wait the event carries the stored fields rather than the locals, so
            // any size recorded in the meantime is what subscribers receive.
            await Task.Delay(100);
            WindowSizeChanged?.Invoke(null, new WindowSizeChangedEventArgs(_lastWidth, _lastHeight));
        });
    }

    private static void OnDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        var (width, height) = GetWindowSize();
        if (width > 0 && height > 0)
        {
            UpdateWindowSize(width, height);
        }
    }

    private static void OnWindowSizeChanged(object sender, EventArgs e)
    {
        var (width, height) = GetWindowSize();
        if (width > 0 && height > 0)
        {
            UpdateWindowSize(width, height);
        }
    }

    private static void UpdateWindowSize(double width, double height)
    {
        _lastWidth = width;
        _lastHeight = height;
        WindowSizeChanged?.Invoke(null, new WindowSizeChangedEventArgs(width, height));
    }

    public static Microsoft.Maui.Controls.Window GetCurrentWindow()
    {
        var application = Microsoft.Maui.Controls.Application.Current;
        if (application == null) return null;

        return application.Windows.FirstOrDefault();
    }

    public static (double Width, double Height) GetWindowSize()
    {
        var window = GetCurrentWindow();

        // Try to get the native WinUI window for accurate size
        var handler = window?.Handler;
        if (handler?.PlatformView is Microsoft.UI.Xaml.Window nativeWindow)
        {
            var bounds = nativeWindow.Bounds;
            return (bounds.Width, bounds.Height);
        }

        // Fallback to MAUI window properties
        if (window != null && window.Width > 0 && window.Height > 0)
        {
            return (window.Width, window.Height);
        }

        // Final fallback to DeviceDisplay
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        // DeviceDisplay reports pixels, so dividing by Density gives device-independent units,
        // e.g. 3840 × 2160 at density 2 gives 1920 × 1080; this measures the whole display, not
        // the window.
        return (displayInfo.Width / displayInfo.Density, displayInfo.Height / displayInfo.Density);
    }

    public static void Cleanup()
    {
        DeviceDisplay.MainDisplayInfoChanged -= OnDisplayInfoChanged;
        if (_trackedWindow != null)
        {
            _trackedWindow.SizeChanged -= OnWindowSizeChanged;
            _trackedWindow = null;
        }
        _isInitialized = false;
    }
}

public class WindowSizeChangedEventArgs : EventArgs
{
    public double Width { get; }
    public double Height { get; }

    public WindowSizeChangedEventArgs(double width, double height)
    {
        Width = width;
        Height = height;
    }
}
