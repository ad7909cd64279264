namespace GalriVio.Client.FirebaseLibrary.UI.MAUI.Services;

/// <summary>
/// Reads options on every access; without registered options push stays off.
/// </summary>
internal static class FirebasePush
{
    /// <summary>
    /// Whether push-capable scenarios are enabled for this app.
    /// </summary>
    public static bool IsEnabled
        => FirebaseRuntime.Options.PushNotifications;
}
