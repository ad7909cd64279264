namespace GalriVio.Client.RemoteControlLibrary.Interfaces;

/// <summary>
/// The kiosk's current single-purchase session reference (slice-2 raw-parity fix).
/// Remote screens that ride the NORMAL local flow — a number pad filling the client's
/// registration — expose no session of their own, so the snapshot took whatever
/// session the page before had set (or none) and the phone "rebooted" itself to a
/// later idle number the moment the kiosk registered the client (server solving it
/// anyway). The registry reads this for screens that don't carry their own session;
/// the "current" resolution stays HERE, at the system-view seam — screens never know
/// foreign session ids (the slice-2 architecture decision).
/// </summary>
public interface IRemoteSessionInfo
{
    /// <summary>The customer's current active session (isActive=true), set only while the
    /// kiosk is in CS mode such that a let-the-other-one-in QR makes sense on
    /// it. Null when not in CS mode or the kiosk has no live activation.</summary>
    string? CurrentSessionCloudId { get; }

    /// <summary>
    /// Each raise bumps the registry version. The id is used only for states without their own
    /// session and is dropped while paused or in settings.
    /// </summary>
    event EventHandler? Changed;
}
