/*
 * Verification states of a white-label domain, six values numbered 0 to 5 implicitly.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Api.WhiteLabel;

public enum WhiteLabelDomainVerificationStatus
{
    NotProvisioned,
    TxtMissing,
    SslPending,
    Pending,
    Verified,
    Failed
}
