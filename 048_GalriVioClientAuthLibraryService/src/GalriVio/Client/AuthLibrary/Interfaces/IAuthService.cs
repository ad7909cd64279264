using GalriVio.AuthLibrary.Core.Models.Api;
using GalriVio.AuthLibrary.Core.Models.OAuth;
using GalriVio.Client.AuthLibrary.Models;
using GalriVio.Client.CommonLibrary.Models;

namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// Sign-in state of the app: browser (OAuth) and email-code sign-in, the start-up auto
    /// login, session checks and renewal, and the signed pages of the user's account.
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// True once a sign-in has completed with a plan; false while a plan is still required.
        /// </summary>
        bool IsLoggedin { get; }

        /// <summary>
        /// True once the start-up auto login has ended (or the login screen was let go).
        /// </summary>
        bool IsAppStartupFlowEnded { get; }

        /// <summary>
        /// True after an update was made mandatory; stays set for the rest of the run.
        /// </summary>
        bool IsForceUpdatePending { get; }

        bool IsInternetConnected { get; }

        /// <summary>
        /// True when the last token refresh did not reach the server (no network, timeout, 5xx).
        /// </summary>
        bool LastRefreshFailedTransiently { get; }

        string? CurrentUserEmail { get; }

        /// <summary>
        /// Where the current plan was bought; null when the server named none.
        /// </summary>
        SubscriptionOrigin? CurrentSubscriptionOrigin { get; }

        /// <summary>
        /// Store name of a store-bought plan, e.g. "apple"; null otherwise.
        /// </summary>
        string? CurrentSubscriptionStore { get; }

        /// <summary>
        /// The signed-in user and organization; null while signed out.
        /// </summary>
        TenantContext? CurrentTenantContext { get; }

        event EventHandler<bool>? LoginStatusChanged;

        event EventHandler<TenantContext?>? TenantChanged;

        /// <summary>
        /// Raised after the user's licence and profile were read again from the server.
        /// </summary>
        event Action? UserInfoRefreshed;

        event Action? NewUserSignedUp;

        event Action? NewUserTrialStarted;

        /// <summary>
        /// Raised with the provider's authorize page, which the UI opens in a browser.
        /// </summary>
        event Action<string>? OpenAuthorizePage;

        /// <summary>
        /// Raised when a sign-in succeeded but the user has no plan yet.
        /// </summary>
        event Action<OAuthTokenResponse>? PaywallNavigationRequired;

        event Action? ForceUpdateRequired;

        event EventHandler<AutoLoginProgressEventArgs>? AutoLoginProgress;

        /// <summary>
        /// Raised after each status check that reached the server.
        /// </summary>
        event EventHandler<StatusCheckResponse?>? StatusCheckCompleted;

        /// <summary>
        /// Raised with the server's result code and message when it rejected a request because
        /// of a support session.
        /// </summary>
        event Action<int, string?>? SupportSessionRejected;

        Task AutoLoginAsync();

        /// <summary>
        /// Browser sign-in: asks for the authorize page, raises <see cref="OpenAuthorizePage"/>
        /// and waits for the redirect that <c>AuthService.HandleOAuthCallback</c> delivers.
        /// </summary>
        Task<OAuthTokenResponse> LoginInitAsync();

        Task<SendOtpResponse> SendOtpAsync(string email);

        Task<OAuthTokenResponse> VerifyOtpAsync(string email, string code);

        Task LogoutAsync();

        Task<BasicResponse> RefreshTokenAsync();

        Task<bool> RefreshUserInfoAsync();

        /// <summary>
        /// Asks the server whether the session is still valid. Throws when the server could not
        /// be reached.
        /// </summary>
        Task<StatusCheckResponse> StatusCheckAsync();

        /// <summary>
        /// Checks the session now and signs out when the server no longer accepts it; returns
        /// whether the session is still valid.
        /// </summary>
        Task<bool> RecheckSessionAsync(string reason);

        /// <summary>
        /// After a purchase: reads the licence again and, when a plan is now in place, completes
        /// the sign-in that was waiting for it. Returns true when it is.
        /// </summary>
        Task<bool> CheckAndCompletePaywallAsync();

        void RequestForceUpdate();

        Task<PaywallUrlResponse> GetSubscriptionPaywallUrlAsync(string? targetPlan = null);

        Task<PaywallUrlResponse> GetCreditsPaywallUrlAsync();

        Task<PaywallUrlResponse> GetManageSubscriptionUrlAsync();

        Task<SignedLinkResponse> GetSignedLinkUrlAsync(string target);
    }
}
