using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Models.Api.WhiteLabel;

/// <summary>
/// A simple <c>{ Type, Name, Value }</c> record instruction (what the white
/// label admin UI needs to add at the domain's DNS), derived from Cloudflare's
/// per-hostname validation records.
/// </summary>
public class WhiteLabelDnsRecord
{
    /// <summary>
    /// These default to empty strings, so an unset record serializes without nulls.
    /// </summary>
    public string Type { get; set; } = "";
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";

    /// <summary>
    /// The JSON serializer needs this to create instances before it fills the properties.
    /// </summary>
    public WhiteLabelDnsRecord()
    {
    }

    public WhiteLabelDnsRecord(string type, string name, string value)
    {
        Type = type;
        Name = name;
        Value = value;
    }
}

public class VerifyWhiteLabelDomainResponse : UserDataResponse
{
    /// <summary>
    /// Starts empty rather than null, so callers can iterate it without a null check.
    /// </summary>
    public List<WhiteLabelDnsRecord> SslValidationRecords { get; set; } = new();

    public VerifyWhiteLabelDomainResponse()
    {
    }

    /// <summary>
    /// Parameter order differs from most responses here: success comes before resultCode.
    /// </summary>
    public VerifyWhiteLabelDomainResponse(bool success, UserDataResultCode resultCode, HttpStatusCode statusCode,
        DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }

    /// <summary>
    /// The aggregated domain verification status (Verified only when set up AND verified AND active).
    /// </summary>
    public WhiteLabelDomainVerificationStatus VerificationStatus { get; set; }

    /// <summary>
    /// The Cloudflare hostname status (Active == traffic routing to us is confirmed).
    /// </summary>
    public string? CloudflareStatus { get; set; }

    /// <summary>
    /// The Cloudflare SSL status (Issued == a verified certificate exists).
    /// </summary>
    public string? SslStatus { get; set; }

    /// <summary>
    /// DNS TXT record <c>_vc-…</c> issued by Cloudflare for this hostname
    /// (cf-custom-hostname <c>ownership_verification</c>) — empty/wrong means
    /// ownership is not yet proven.
    /// </summary>
    public string? OwnershipTxtName { get; set; }

    /// <summary>
    /// DNS TXT record <c>_cf-…</c> issued by Cloudflare for this hostname
    /// (ownership_verification_http <c>_cf-custom-hostname.&lt;host&gt;</c>).
    /// </summary>
    public string? OwnershipTxtValue { get; set; }

    /// <summary>
    /// The CNAME Cloudflare needs to reach our origin: existing <c>Type</c> must become
    /// <c>CNAME</c> with name/value as here — <c>proxied</c> MUST be off for certificate
    /// issuance — or set the apex's CNAME to <c>Value</c> at the provider (flattening).
    /// Null when no zone is configured.
    /// </summary>
    public WhiteLabelDnsRecord? DcvDelegation { get; set; }

    /// <summary>
    /// True when existing DNS pins <c>cloudflare-verify</c> TXT records that conflict
    /// with the token issued for this hostname — they must be removed first or
    /// Cloudflare keeps reporting pending_deletion.
    /// </summary>
    public bool HasConflictingTxt { get; set; }

    /// <summary>
    /// The UTC time of this check. The statuses above are a snapshot from that moment.
    /// </summary>
    public DateTime LastCheckedAtUtc { get; set; }
}
