namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Marker registered by AddNoInternetBadge; the screen settings show the offline badge options
/// only when one is registered.
/// </summary>
public sealed class NoInternetBadgeRegistration
{
}
