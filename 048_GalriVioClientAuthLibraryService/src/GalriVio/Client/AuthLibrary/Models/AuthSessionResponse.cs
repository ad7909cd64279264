using GalriVio.AuthLibrary.Core.Models.OAuth;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.LicensingLibrary.Core;

namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// The sign-in, token-refresh and user-info replies as the client reads them: the login
    /// result plus the session tokens, the user's profile and the licence (plan, subscription,
    /// trial, credits, timed add-ons, temporary seat). The tokens are empty on a user-info reply.
    /// </summary>
    public class AuthSessionResponse : OAuthTokenResponse
    {
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        public DateTime ExpiresAt { get; set; }

        public string? Email { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? AvatarUrl { get; set; }
        public string? PreferredLanguage { get; set; }
        public bool IsTesterUser { get; set; }

        /// <summary>
        /// The organization the user works in; null for a personal account.
        /// </summary>
        public string? OrganizationId { get; set; }

        public int Credits { get; set; }
        public LocalSubscriptionInfo? SubscriptionDetails { get; set; }
        public DateTime? TrialEndsAt { get; set; }
        public LicensePlan? Plan { get; set; }
        public OAuthFeatureAddOns? FeatureAddOns { get; set; }
        public OAuthTemporaryCapacity? TemporaryCapacity { get; set; }
    }
}
