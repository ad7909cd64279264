/*
 * Setup switches: push notifications default off, Crashlytics default on, Android channel id
 * optional.
 */
namespace GalriVio.Client.FirebaseLibrary.UI.MAUI.Models;

public sealed class FirebaseSetupOptions
{
    public bool PushNotifications { get; set; }
    public bool Crashlytics { get; set; } = true;
    public string? AndroidNotificationChannelId { get; set; }
}
