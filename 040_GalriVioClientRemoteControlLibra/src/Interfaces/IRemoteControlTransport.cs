using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.RemoteControlLibrary.Interfaces;

/// <summary>
/// Product layer between RemoteControlLibrary (rules) and RealtimeLibrary (socket):
/// the kiosk talks in neutral RFC models, never in channel/socket terms.
/// </summary>
public interface IRemoteControlTransport
{
    bool IsConnected { get; }

    /// <summary>True while a (re)connect loop is actively trying — lets the UI show
    /// an honest "Reconnecting…" instead of "Offline" on a dropped link.</summary>
    bool IsReconnecting { get; }

    string? KioskChannelId { get; }

    /// <summary>Connect-time capability advertisement — MANDATORY server
    /// arguments: the server is the gate, a missing/partial advertisement is
    /// invalid. No defaults: a caller/UI that doesn't advertise must not connect.</summary>
    Task<bool> ConnectAsync(string? eventCloudId, bool operatorEnabled, bool guestEnabled, bool sharedUploadEnabled, CancellationToken ct);

    /// <summary>The server's ground truth for what the indexer currently allows
    /// (RemoteControlAllowGuest/SharedUpload settings) — the toggles only choose
    /// the initial connect-time advertisement; the phone mirrors (and force-syncs)
    /// the server value instead of trusting its own toggle state. Defaults keep it
    /// compile-additive for non-guest fakes.</summary>
    bool ServerGuestEnabled => true;

    /// <summary>
    /// Like ServerGuestEnabled, this defaults to true, so an implementation that does not override
    /// it reports shared upload as allowed.
    /// </summary>
    bool ServerSharedUploadEnabled => true;
    Task DisconnectAsync();

    /// <summary>
    /// The state is the registry's complete snapshot, including the StateVersion the phone echoes
    /// back in its commands.
    /// </summary>
    Task PublishStateAsync(KioskState state, CancellationToken ct);
    /// <summary>
    /// The result carries the rejection reason, letting the phone settle or revert its pending
    /// state.
    /// </summary>
    Task ReportCommandResultAsync(CommandResult result, CancellationToken ct);

    /// <summary>
    /// Each command carries the CommandId and StateVersion that the registry uses for duplicate and
    /// staleness checks.
    /// </summary>
    event EventHandler<RemoteCommand>? CommandReceived;
    event EventHandler<GuestMediaReady>? GuestMediaReceived;

    /// <summary>Fired with the new state whenever we Claim/Release (this phone or any
    /// phone), so the kiosk dims its guest panel while someone else drives.</summary>
    event EventHandler<bool>? GuestClaimChanged;

    /// <summary>Fired when the server asks for a fresh state (mobile join) — the owner
    /// may debounce and republish.</summary>
    event EventHandler? StateRequested;

    /// <summary>Fired when the transport CONNECTION changes (mid-life reconnect), so
    /// the owner resends its capabilities — the server advertisement is connection-
    /// scoped and a new connection knows nothing of the old one.</summary>
    event EventHandler? ConnectionStateChanged;
}
