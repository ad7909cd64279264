/*
 * Defines the scan lifecycle states, the failure reasons reported to callers, and the immutable
 * status record raised on each change, with a shared Ready instance used for resets.
 */
namespace GalriVio.Client.LeadCaptureBadgeLibrary.Models;

public enum LeadBadgeScanState
{
    Ready,

    Resolving,

    Registered,

    Failed
}

public enum LeadBadgeScanError
{
    None,

    EventNotSynced,

    NotConfigured,

    BadgeNotFound,

    InvalidBarcode,

    ProviderError,

    NotAuthorized,

    Timeout,

    EventNotFound,

    Network
}

public sealed record LeadBadgeScanStatus(LeadBadgeScanState State, LeadBadgeScanError Error = LeadBadgeScanError.None, string? DisplayName = null, bool WaitingForSession = false, string? ServerMessage = null)
{
    public static readonly LeadBadgeScanStatus Ready = new(LeadBadgeScanState.Ready);
}
