namespace GalriVio.AuthLibrary.Core.Enums;

/// <summary>
/// Result codes of the auth endpoints. Clients also cast raw server codes to this type, so a
/// code with no member here stays a plain number.
/// </summary>
public enum AuthResultCode
{
    InvalidToken,
    PackageNotAuthorized,
    UserNotFound,
    AdditionalSeatExpired,
    AdditionalSeatExpiredBasePlanRequired,
    PendingAccountDeletion,
    SupportSessionDeviceBanned
}
