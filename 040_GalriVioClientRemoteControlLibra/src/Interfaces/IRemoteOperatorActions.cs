using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.RemoteControlLibrary.Interfaces;

/// <summary>
/// Operator-surface actions contributed by the app shell instead of one screen
/// (slice-2 item 7 Pausa): they appear in the snapshot whenever present — even
/// on lost screens — and are Operator-only like every operator action.
/// </summary>
public interface IRemoteOperatorActions
{
    /// <summary>True while settings owns its own remote-control stream. Unlike
    /// <see cref="IsPaused"/>, this changes the channel snapshot and supported
    /// actions itself.</summary>
    bool IsInSettings { get => false; }

    /// <summary>True while the operator has the kiosk "away" (off-shift / break).
    /// While true the auto page-swap is held back in the shell, so the app does
    /// not continuously move on to a fresh screen while no customer is being served.</summary>
    bool IsPaused { get; }

    /// <summary>The title of the customer page currently on screen — the registry
    /// reports it while a pause actually holds the swap, so the remote shows what
    /// is being paused instead of a generic label. Null/empty when paused anyway
    /// (break) or when nothing customer-facing is showing.</summary>
    string? PausedTitle { get; }

    /// <summary>
    /// Listed ids are matched before screen actions and accepted only for the Operator role, so a
    /// screen action with the same id is shadowed. This is read on every snapshot and every
    /// command.
    /// </summary>
    IReadOnlyList<RemoteAction> GetActions();

    /// <summary>Executes the action; false = the kiosk refused (stale/irrelevant).</summary>
    Task<bool> TryExecuteAsync(string actionId);

    /// <summary>
    /// Raising this bumps the registry version and republishes. Raise it when IsPaused,
    /// IsInSettings, PausedTitle or the action list change.
    /// </summary>
    event EventHandler? Changed;
}
