namespace GalriVio.LeadCaptureBadgeLibrary.Core.Enums;

/// <summary>
/// Success is the first member, so a response without a code reads as Success.
/// </summary>
public enum LeadBadgeResolveResultCode
{
    Success,
    BadgeNotFound,
    InvalidBarcode,
    ProviderError,
    NotConfigured,
    NotAuthorized,
    Timeout,
    EventNotFound
}
