using GalriVio.AuthLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.AuthLibrary.Core.Models.OAuth;

/// <summary>
/// Reply to a login (OAuth or one-time code), with the user, subscription and trial it found.
/// </summary>
public class OAuthTokenResponse : ApiResponse
{
    public AuthResultCode ResultCode { get; set; }

    /// <summary>
    /// True when this login created the account.
    /// </summary>
    public bool IsNewUser { get; set; }

    /// <summary>
    /// True when the login succeeded but the user has no plan yet.
    /// </summary>
    public bool PaywallRequired { get; set; }

    /// <summary>
    /// Code attempts left after a failed verification; null when the server gives no count.
    /// </summary>
    public int? RemainingAttempts { get; set; }

    public OAuthUserInfo? User { get; set; }

    public OAuthSubscriptionInfo? Subscription { get; set; }

    public OAuthTrialInfo? Trial { get; set; }
}
