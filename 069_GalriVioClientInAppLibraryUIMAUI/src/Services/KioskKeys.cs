/*
 * Turns kiosk key names into messenger broadcasts. F11 and F12 send a dashboard trigger on key
 * down only, and other keys send key-down and key-up messages.
 */
namespace GalriVio.Client.InAppLibrary.UI.MAUI.Services;

using GalriVio.Client.InAppLibrary.Messages;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.JSInterop;

public static class KioskKeys
{
    public static void KeyDown(string? key)
    {
        if (string.IsNullOrEmpty(key)) return;
        if (key is "F11" or "F12")
            WeakReferenceMessenger.Default.Send(new TriggerDashboardMessage());
        else
            WeakReferenceMessenger.Default.Send(new KioskKeyDownMessage(key));
    }

    public static void KeyUp(string? key)
    {
        if (string.IsNullOrEmpty(key) || key is "F11" or "F12") return;
        WeakReferenceMessenger.Default.Send(new KioskKeyUpMessage(key));
    }

    /// <summary>
    /// JavaScript calls this through Blazor interop, and it uses the same logic as native key
    /// handlers.
    /// </summary>
    [JSInvokable]
    public static void OnKioskKeyDown(string key) => KeyDown(key);

    [JSInvokable]
    public static void OnKioskKeyUp(string key) => KeyUp(key);
}
