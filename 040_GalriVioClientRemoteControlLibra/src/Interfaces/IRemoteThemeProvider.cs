using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.RemoteControlLibrary.Interfaces;

/// <summary>
/// Contributes the active screen's resolved kiosk theme to the snapshot — the
/// mobile's customization colors USE it instead of hardcoding, so mirroring is
/// authoritative rather than a guess (the kiosk theme drives colors).
/// </summary>
public interface IRemoteThemeProvider
{
    /// <summary>Theme for the named screen, or null when nothing applies. Opacity is
    /// a 0–100 percentage; when the screen's own state already carries a theme, the
    /// registry fills that theme's unset options from this one (so a QR/waiting session
    /// screen still mirrors the configured background).</summary>
    RemoteTheme? BuildTheme(string screenKey, string? backgroundSettingKey, string? opacitySettingKey);

    /// <summary>
    /// Each raise increments the registry version even if the resulting theme is unchanged.
    /// BuildTheme can receive "settings" or "pause" as the key.
    /// </summary>
    event EventHandler? ThemeChanged;
}
