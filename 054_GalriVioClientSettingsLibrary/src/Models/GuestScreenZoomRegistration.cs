namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Marker registered by the in-app services when the guest screen zoom is available; the device
/// settings page shows its zoom section only when one is registered.
/// </summary>
public sealed class GuestScreenZoomRegistration
{
}
