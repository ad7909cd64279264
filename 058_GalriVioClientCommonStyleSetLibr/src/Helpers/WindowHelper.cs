/*
 * Tracks the size of the application's first window and reports it through the static
 * `WindowSizeChanged` event. `Initialize` subscribes once, to display changes and to the first
 * window's size changes, and stores the current size. About 100 ms later it raises an initial
 * event on the main thread. `Cleanup` removes those subscriptions and allows `Initialize` to run
 * again. `GetWindowSize` uses the native WinUI window bounds first, then the MAUI window size,
 * then the main display size divided by density.
 */
using Microsoft.UI.Windowing;
using Microsoft.Maui.Graphics;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;

public static class WindowHelper
{
    private static double _lastWidth;
    private static double _lastHeight;
    private static bool _isInitialized;
    /// <summary>
    /// The window is kept so `Cleanup` can unsubscribe from the same window that `Initialize`
    /// subscribed to.
    /// </summary>
    private static Window? _subscribedWindow;

    public static event EventHandler<WindowSizeChangedEventArgs>? WindowSizeChanged;

    public static void Initialize()
    {
        // Repeat calls do nothing until `Cleanup` resets the flag.
        if (_isInitialized)
        {
            return;
        }

        _isInitialized = true;

        DeviceDisplay.MainDisplayInfoChanged += OnDisplayInfoChanged;

        // Only the first window that exists now is followed. A window that appears later is not
        // subscribed.
        _subscribedWindow = GetCurrentWindow();
        if (_subscribedWindow != null)
        {
            _subscribedWindow.SizeChanged += OnWindowSizeChanged;
        }

        var (width, height) = GetWindowSize();
        _lastWidth = width;
        _lastHeight = height;

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(100);
            // This reads the stored size when it fires, so a size change in the first 100 ms is
            // reported with its new values.
            WindowSizeChanged?.Invoke(null, new WindowSizeChangedEventArgs(_lastWidth, _lastHeight));
        });
    }

    private static void OnDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        var (width, height) = GetWindowSize();
        // A zero or negative size is ignored, and the last reported size stays.
        if (width > 0 && height > 0)
        {
            UpdateWindowSize(width, height);
        }
    }

    private static void OnWindowSizeChanged(object? sender, EventArgs e)
    {
        var (width, height) = GetWindowSize();
        if (width > 0 && height > 0)
        {
            UpdateWindowSize(width, height);
        }
    }

    private static void UpdateWindowSize(double width, double height)
    {
        // The event is raised even if the size has not changed.
        _lastWidth = width;
        _lastHeight = height;
        WindowSizeChanged?.Invoke(null, new WindowSizeChangedEventArgs(width, height));
    }

    public static Window? GetCurrentWindow()
    {
        var application = Application.Current;
        if (application == null)
        {
            return null;
        }

        // Returns the first window, or null if the application has no windows.
        return application.Windows.FirstOrDefault();
    }

    public static (double Width, double Height) GetWindowSize()
    {
        var window = GetCurrentWindow();
        
        if (window?.Handler?.PlatformView is Microsoft.UI.Xaml.Window winUIWindow)
        {
            var bounds = winUIWindow.Bounds;
            return (bounds.Width, bounds.Height);
        }

        // A window whose width or height is not positive falls through to the display size.
        if (window != null && window.Width > 0 && window.Height > 0)
        {
            return (window.Width, window.Height);
        }

        var displayInfo = DeviceDisplay.MainDisplayInfo;
        // A 2560 × 1440 display at density 2 reports 1280 × 720.
        return (displayInfo.Width / displayInfo.Density, displayInfo.Height / displayInfo.Density);
    }

    public static void Cleanup()
    {
        DeviceDisplay.MainDisplayInfoChanged -= OnDisplayInfoChanged;
        if (_subscribedWindow != null)
        {
            _subscribedWindow.SizeChanged -= OnWindowSizeChanged;
            _subscribedWindow = null;
        }
        // Resetting the flag lets a later `Initialize` subscribe again.
        _isInitialized = false;
    }
}

/// <summary>
/// Carries the width and height that were reported by `WindowHelper.WindowSizeChanged`.
/// </summary>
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
