using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.RemoteControlLibrary.Interfaces;

/// <summary>
/// A kiosk screen remote-control can show and drive (slice-2 item 2, the general
/// absorption contract): one per real surface — ClientSetup, NumberPad,
/// PhotoPositions, ClientDataCnf, SelectionGrid…. The snapshot is built on
/// demand (never cached) and an action re-checks everything at execution time,
/// because an unattended screen can change while mobile and serial compete.
/// </summary>
public interface IRemoteScreen
{
    /// <summary>Stable id of the surface ("number-pad", "select-photos",
    /// "client-data-cnf"…) — also the echoed current_state key.</summary>
    string ScreenKey { get; }

    /// <summary>Neutral key of this screen's kiosk theme setting. The app's theme provider
    /// includes only keys present in ITheme.Settings, so missing/custom themes degrade to
    /// built-in chrome. Null keeps background inherited and chrome identical to the real
    /// surface, even when a sparse theme lacks Bkg/BkgOpacity.</summary>
    string? BackgroundSettingKey => null;

    /// <summary>JSON-numeric opacity key for <see cref="BackgroundSettingKey"/>; the provider
    /// drops its MediaOpacity when the key is absent and the mobile keeps its default opacity.</summary>
    string? BackgroundOpacityKey => null;

    /// <summary>Builds the current user-facing content. The registry stamps the
    /// version, kiosk channel and event — screens stay unaware of RFC transport.</summary>
    KioskState BuildState();

    /// <summary>
    /// Runs a remote action through the screen's ORIGINAL operation (the same
    /// handler the touch UI uses). Returns false/throws when no longer valid; the
    /// registry maps that to stale_state / execution_failed.
    /// </summary>
    Task<bool> ExecuteAsync(string actionId, IReadOnlyDictionary<string, string>? args, CancellationToken ct);

    /// <summary>Raised when BuildState would produce different content (the owner
    /// debounces and ships a fresh snapshot).</summary>
    event EventHandler? StateChanged;
}
