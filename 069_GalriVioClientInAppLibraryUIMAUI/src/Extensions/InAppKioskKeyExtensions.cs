namespace GalriVio.Client.InAppLibrary.UI.MAUI.Extensions;

using Services;

/// <summary>
/// Wires operator keyboard keys for the kiosk on Windows: F11 / F12 (dashboard),
/// plus F13, Space and S forwarded as kiosk key messages.
/// </summary>
public static class InAppKioskKeyExtensions
{
    public static MauiAppBuilder UseInAppKioskKeys(this MauiAppBuilder builder)
    {
#if WINDOWS
        // Use PropertyMapper on WindowHandler instead of OnMauiWindowCreated.
        // The lambda may fire several times, so the handlers are detached before
        // being attached and never end up duplicated. The handler reads PlatformView
        // directly, so no extra GetPlatformWindow() call in the handler.
        Microsoft.Maui.Handlers.WindowHandler.Mapper.AppendToMapping(
            "InAppKioskOperatorKeys",
            (handler, view) =>
        {
            var window = handler.PlatformView;
            if (window is null) return;

            if (window.Content is Microsoft.UI.Xaml.FrameworkElement root)
            {
                root.IsTabStop = true;
                root.KeyDown -= OnOperatorKeyDown;
                root.KeyDown += OnOperatorKeyDown;
                root.KeyUp -= OnKioskKeyUp;
                root.KeyUp += OnKioskKeyUp;
            }
        });
#endif
        return builder;
    }

#if WINDOWS
    private static string? ToKioskKey(Windows.System.VirtualKey key) => key switch
    {
        Windows.System.VirtualKey.F11 => "F11",
        Windows.System.VirtualKey.F12 => "F12",
        Windows.System.VirtualKey.F13 => "F13",
        Windows.System.VirtualKey.Space => "Space",
        Windows.System.VirtualKey.S => "S",
        _ => null
    };

    private static void OnOperatorKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        var kioskKey = ToKioskKey(e.Key);
        if (kioskKey is null) return;
        KioskKeys.KeyDown(kioskKey);
    }

    private static void OnKioskKeyUp(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        var kioskKey = ToKioskKey(e.Key);
        if (kioskKey is not null)
            KioskKeys.KeyUp(kioskKey);
    }
#endif
}
