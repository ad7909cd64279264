/*
 * Runs the client side of sign-in and session upkeep against the auth endpoints, and keeps the
 * resulting session on the device. Both sign-in paths, the browser redirect with PKCE and the
 * emailed code, end in CompleteSignInAsync. That method hands the reply to ApplySession, which
 * writes the licence, account, add-ons and tenant, and then chooses between the paywall and
 * SetLoggedIn. AutoLoginAsync resumes a stored licence at start-up, either through
 * RefreshTokenAsync or through an offline expiry check, while RecheckSessionAsync, LogoutAsync and
 * ClearLocalSession verify or end the session later. Login, paywall and tenant state sit behind
 * _stateLock, and events are raised after that lock is released; the pending redirect and the push
 * token are static so that platform entry points can reach them before any instance exists.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using GalriVio.AuthLibrary.Core.Models.Api;
using GalriVio.AuthLibrary.Core.Models.OAuth;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Models;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;

namespace GalriVio.Client.AuthLibrary.Services
{
    /// <summary>
    /// Sign-in against the auth endpoints of the platform API.
    /// <list type="bullet">
    ///   <item>Browser sign-in (OAuth authorization code with PKCE): <c>auth/oauthinit</c> gives the
    ///   authorize page, the app's custom-scheme redirect comes back through
    ///   <see cref="HandleOAuthCallback"/>, and <c>auth/oauthtoken</c> exchanges the code.</item>
    ///   <item>Email code: <c>auth/sendotp</c>, then <c>auth/verifyotp</c>.</item>
    ///   <item>Session: <c>auth/refreshtoken</c>, <c>auth/userinfo</c>, <c>auth/statuscheck</c>,
    ///   <c>auth/logout</c>.</item>
    /// </list>
    /// A session reply is kept as the device licence (<see cref="IDeviceLicenseInfoManager"/>),
    /// whose access token the API client sends with every request. A sign-in whose user has no
    /// plan keeps the tokens (the paywall pages need them) but does not count as logged in until
    /// <see cref="CheckAndCompletePaywallAsync"/> sees a plan.
    /// </summary>
    public class AuthService : IAuthService
    {
        /// <summary>
        /// Relative endpoint paths handed to the API client. Every call below is a POST, and
        /// several send no body.
        /// </summary>
        private const string OAuthInitEndpoint = "auth/oauthinit";
        private const string OAuthTokenEndpoint = "auth/oauthtoken";
        private const string SendOtpEndpoint = "auth/sendotp";
        private const string VerifyOtpEndpoint = "auth/verifyotp";
        private const string RefreshTokenEndpoint = "auth/refreshtoken";
        private const string UserInfoEndpoint = "auth/userinfo";
        private const string StatusCheckEndpoint = "auth/statuscheck";
        private const string LogoutEndpoint = "auth/logout";
        private const string SubscriptionPaywallEndpoint = "auth/subscriptionpaywallurl";
        private const string CreditsPaywallEndpoint = "auth/creditspaywallurl";
        private const string ManageSubscriptionEndpoint = "auth/managesubscriptionurl";
        private const string SignedLinkEndpoint = "auth/signedlink";
        private const string PushTokenEndpoint = "auth/pushtoken";

        /// <summary>
        /// After this long the login screen is let go even if the auto login has not ended.
        /// </summary>
        private static readonly TimeSpan AutoLoginUiReleaseAfter = TimeSpan.FromSeconds(20);

        // The OAuth redirect arrives through a static entry point (protocol activation, embedded
        // web view), so the pending browser sign-in is held statically. A newer sign-in replaces
        // an older one, which then ends as cancelled.
        private static readonly object _oauthLock = new();
        /// <summary>
        /// Set by LoginInitAsync and taken, by setting it to null, by HandleOAuthCallback or
        /// ReleasePendingCallback. Completion always goes through TrySetResult, so a redirect that
        /// arrives after the sign-in has given up is dropped without error.
        /// </summary>
        private static TaskCompletionSource<string?>? _pendingOAuthCallback;

        // The push token can arrive before any instance exists or before sign-in.
        private static readonly object _pushLock = new();
        /// <summary>
        /// Holds the latest non-blank push token. ClearLocalSession does not touch it, so after a
        /// logout the next sign-in registers the same token again through SetLoggedIn.
        /// </summary>
        private static string? _pushToken;
        /// <summary>
        /// The most recently constructed AuthService, which OnFcmTokenReceived uses to send the
        /// token at once. Each constructor overwrites it, and nothing here clears it.
        /// </summary>
        private static AuthService? _instance;

        /// <summary>
        /// Carries every endpoint call. The constructor subscribes to its RequestRejected event.
        /// </summary>
        private readonly IApiClientService _apiClient;
        /// <summary>
        /// Holds the stored LocalTokenInfo with tokens, expiry, plan and user. Nearly every method
        /// reads it to decide whether a session exists at all.
        /// </summary>
        private readonly IDeviceLicenseInfoManager _licenseManager;
        private readonly IAccountInfoManager _accountInfoManager;
        /// <summary>
        /// Optional. On every transition to logged in it receives the user id, and LogoutAsync
        /// tells it to log out after the local session is cleared.
        /// </summary>
        private readonly IRevenueCatService? _revenueCat;
        /// <summary>
        /// Optional store of a token that is sent with a sign-in request and deleted only after
        /// that sign-in has been stored.
        /// </summary>
        private readonly IHandoffTokenStore? _handoffTokenStore;
        /// <summary>
        /// Optional. Its earlier device identifier goes with each sign-in request, and Complete is
        /// called once a sign-in has been stored.
        /// </summary>
        private readonly IDeviceIdMigration? _deviceIdMigration;
        /// <summary>
        /// Optional per-user organization choice, which wins over the server's organization in
        /// UpdateTenantContext.
        /// </summary>
        private readonly ISelectedOrganizationStore? _selectedOrganizationStore;

        /// <summary>
        /// Guards _isLoggedIn, _paywallPending, _tenantContext and _serverOrganizationId. Events
        /// are always raised after it is released.
        /// </summary>
        private readonly object _stateLock = new();
        private bool _isLoggedIn;
        /// <summary>
        /// True while the last sign-in or refresh said a plan is required. While it is set,
        /// AutoLoginAsync and CompleteSignInAsync do not mark the user as logged in.
        /// </summary>
        private bool _paywallPending;
        private TenantContext? _tenantContext;
        /// <summary>
        /// The organization named by the last stored reply. It is only a fallback when this device
        /// has no selection for the user.
        /// </summary>
        private string? _serverOrganizationId;
        /// <summary>
        /// Either 0 or 1, swapped with Interlocked so that only one AutoLoginAsync runs at a time.
        /// </summary>
        private int _autoLoginRunning;

        /// <summary>
        /// Only the first three dependencies are required; the optional ones switch on extra steps.
        /// Constructing an instance also makes it the static target for immediate push-token sends,
        /// replacing any earlier instance.
        /// </summary>
        public AuthService(
            IApiClientService apiClient,
            IDeviceLicenseInfoManager licenseManager,
            IAccountInfoManager accountInfoManager,
            IRevenueCatService? revenueCat = null,
            IHandoffTokenStore? handoffTokenStore = null,
            IDeviceIdMigration? deviceIdMigration = null,
            ISelectedOrganizationStore? selectedOrganizationStore = null)
        {
            _apiClient = apiClient;
            _licenseManager = licenseManager;
            _accountInfoManager = accountInfoManager;
            _revenueCat = revenueCat;
            _handoffTokenStore = handoffTokenStore;
            _deviceIdMigration = deviceIdMigration;
            _selectedOrganizationStore = selectedOrganizationStore;

            _apiClient.RequestRejected += OnRequestRejected;

            lock (_pushLock)
            {
                _instance = this;
            }
        }

        /// <summary>
        /// Reads under the lock. It stays false for a sign-in that is waiting on the paywall, even
        /// though that sign-in's tokens are stored.
        /// </summary>
        public bool IsLoggedin
        {
            get { lock (_stateLock) return _isLoggedIn; }
        }

        /// <summary>
        /// Becomes true when auto login finishes, or earlier when ReleaseUiLaterAsync fires after
        /// 20 seconds. Nothing here sets it back to false.
        /// </summary>
        public bool IsAppStartupFlowEnded { get; private set; }

        /// <summary>
        /// Only RequestForceUpdate sets it, and nothing here clears it.
        /// </summary>
        public bool IsForceUpdatePending { get; private set; }

        public bool IsInternetConnected => _apiClient.IsInternetConnected;

        /// <summary>
        /// Describes only the most recent RefreshTokenAsync call. It is true when that call failed
        /// for a network, timeout, server, rate-limit or maintenance reason, and false on success,
        /// on a server rejection, or when no refresh token exists.
        /// </summary>
        public bool LastRefreshFailedTransiently { get; private set; }

        /// <summary>
        /// Prefers the account cache and falls back to the user stored in the licence. It is null
        /// when neither has an email.
        /// </summary>
        public string? CurrentUserEmail =>
            _accountInfoManager.Current?.Email ?? _licenseManager.Current?.LicenseData?.User?.Email;

        /// <summary>
        /// Copied from the last stored reply's subscription in ApplySession, and reset to null by
        /// ClearLocalSession.
        /// </summary>
        public SubscriptionOrigin? CurrentSubscriptionOrigin { get; private set; }

        public string? CurrentSubscriptionStore { get; private set; }

        public TenantContext? CurrentTenantContext
        {
            get { lock (_stateLock) return _tenantContext; }
        }

        /// <summary>
        /// Fires only on a real change of the flag, because SetLoggedIn returns early when the
        /// value is unchanged.
        /// </summary>
        public event EventHandler<bool>? LoginStatusChanged;
        /// <summary>
        /// Fires with null after sign-out, and whenever the user or the organization changes.
        /// </summary>
        public event EventHandler<TenantContext?>? TenantChanged;
        public event Action? UserInfoRefreshed;
        public event Action? NewUserSignedUp;
        public event Action? NewUserTrialStarted;
        public event Action<string>? OpenAuthorizePage;
        /// <summary>
        /// Carries the whole sign-in reply, tokens included. The session is already stored in the
        /// licence when this fires.
        /// </summary>
        public event Action<OAuthTokenResponse>? PaywallNavigationRequired;
        public event Action? ForceUpdateRequired;
        /// <summary>
        /// Fires once per stage with a null outcome, then once more with the final outcome.
        /// Exceptions thrown by handlers are caught and traced.
        /// </summary>
        public event EventHandler<AutoLoginProgressEventArgs>? AutoLoginProgress;
        public event EventHandler<StatusCheckResponse?>? StatusCheckCompleted;
        /// <summary>
        /// Receives the numeric result code and the server message of a rejected request whose
        /// result code name starts with SupportSession.
        /// </summary>
        public event Action<int, string?>? SupportSessionRejected;

        // ── Static entry points ──────────────────────────────────────────────

        /// <summary>
        /// Delivers the OAuth redirect (or null when the browser flow was closed, cancelled or
        /// could not start) to the sign-in waiting in <see cref="LoginInitAsync"/>. A URL with a
        /// path registered in <see cref="OAuthCallback"/> goes to that handler instead, and a URL
        /// of another scheme is not an OAuth redirect and is ignored.
        /// </summary>
        public static void HandleOAuthCallback(string? url, string source)
        {
            // A null url skips the URL checks and goes straight to the pending sign-in, where it
            // ends the sign-in as cancelled.
            if (url is not null)
            {
                // Registered path handlers get first claim. A URL one of them takes never reaches
                // the pending sign-in.
                if (OAuthCallback.TryDispatchToPathHandler(url))
                    return;
                // Only the app's own scheme can carry an OAuth redirect. Any other URL leaves the
                // pending sign-in still waiting.
                if (!url.StartsWith(OAuthCallback.SchemePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    AuthTelemetry.Event("oauth_callback_ignored", ("source", source));
                    return;
                }
            }

            TaskCompletionSource<string?>? pending;
            // Taking and clearing the slot under one lock means two redirects arriving together
            // complete at most one sign-in; the second finds nothing pending.
            lock (_oauthLock)
            {
                pending = _pendingOAuthCallback;
                _pendingOAuthCallback = null;
            }

            AuthTelemetry.Event("oauth_callback", ("source", source), ("has_url", url is not null), ("pending", pending is not null));
            // Completed outside the lock. TrySetResult turns a late or duplicate completion into a
            // no-op.
            pending?.TrySetResult(url);
        }

        /// <summary>
        /// Receives the device's push token; it is registered for the user now when signed in,
        /// otherwise at the next sign-in.
        /// </summary>
        public static void OnFcmTokenReceived(string token)
        {
            // Blank tokens are dropped, so a good token already stored is never overwritten by
            // one.
            if (string.IsNullOrWhiteSpace(token))
                return;

            AuthService? instance;
            lock (_pushLock)
            {
                _pushToken = token;
                instance = _instance;
            }

            // When signed out the token simply waits in _pushToken until SetLoggedIn sends it. The
            // send is not awaited and traces its own failures.
            if (instance is not null && instance.IsLoggedin)
                _ = instance.SendPushTokenAsync();
        }

        // ── Sign-in ──────────────────────────────────────────────────────────

        public async Task<OAuthTokenResponse> LoginInitAsync()
        {
            // Fresh values for each sign-in. 32 random bytes give a 43-character base64url state
            // and 64 bytes give an 86-character verifier, which is inside PKCE's 43–128 range.
            // Only the verifier's challenge is sent at init.
            string state = RandomUrlToken(32);
            string codeVerifier = RandomUrlToken(64);
            string redirectUri = OAuthCallback.Uri;

            // RunContinuationsAsynchronously keeps the rest of this method from running inline
            // inside whoever completes the source, whether that is the redirect handler or a newer
            // sign-in.
            var callback = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            TaskCompletionSource<string?>? previous;
            lock (_oauthLock)
            {
                previous = _pendingOAuthCallback;
                _pendingOAuthCallback = callback;
            }
            // A sign-in that was already waiting is completed with null, so its LoginInitAsync
            // returns a failure instead of waiting forever.
            previous?.TrySetResult(null);

            try
            {
                var init = await _apiClient.SendPostRequest<OAuthInitRequest, OAuthInitResponse>(OAuthInitEndpoint, new OAuthInitRequest
                {
                    RedirectUri = redirectUri,
                    State = state,
                    CodeChallenge = CodeChallenge(codeVerifier),
                });
                // The pending source is released before this early return. The finally block
                // repeats the release, and TrySetResult makes that repeat harmless.
                if (init is null || !init.Success || string.IsNullOrWhiteSpace(init.AuthorizeUrl))
                {
                    ReleasePendingCallback(callback);
                    return Failed<OAuthTokenResponse>(init?.Message, init?.StatusCode);
                }

                AuthTelemetry.Event("oauth_authorize_opened");
                // The handler is what opens the page. There is no timeout: the await below lasts
                // until HandleOAuthCallback or a newer LoginInitAsync completes the source.
                OpenAuthorizePage?.Invoke(init.AuthorizeUrl!);

                // Because of ConfigureAwait(false), the rest of the method continues on a pool
                // thread, so handlers raised later in CompleteSignInAsync may run off the UI
                // thread.
                string? redirect = await callback.Task.ConfigureAwait(false);
                // Null means the flow was cancelled or replaced. It is reported as a failure with
                // an empty message and status BadRequest.
                if (redirect is null)
                    return Failed<OAuthTokenResponse>(null, null);

                var query = ParseQuery(redirect);
                query.TryGetValue("code", out var code);
                query.TryGetValue("state", out var returnedState);
                // The state must be the one this sign-in sent; anything else is not our redirect.
                if (query.ContainsKey("error") || string.IsNullOrEmpty(code) || !string.Equals(returnedState, state, StringComparison.Ordinal))
                {
                    // Only booleans are logged, never the code or the state value.
                    AuthTelemetry.Event("oauth_redirect_rejected", ("has_code", !string.IsNullOrEmpty(code)), ("state_match", returnedState == state));
                    return Failed<OAuthTokenResponse>(null, null);
                }

                // The code is redeemed with the verifier kept in memory since init, which ties the
                // exchange to this client's challenge. State and redirect URI are sent exactly as
                // at init.
                var session = await _apiClient.SendPostRequest<OAuthCodeExchangeRequest, AuthSessionResponse>(OAuthTokenEndpoint, new OAuthCodeExchangeRequest
                {
                    Code = code!,
                    State = state,
                    CodeVerifier = codeVerifier,
                    RedirectUri = redirectUri,
                    HandoffToken = await GetHandoffTokenAsync(),
                    PreviousDeviceUniqueIdentifier = _deviceIdMigration?.PreviousDeviceUniqueIdentifier,
                });

                // Whatever reply arrives, including null, goes to CompleteSignInAsync, which turns
                // null into a failure.
                return await CompleteSignInAsync(session, "oauth");
            }
            finally
            {
                // Runs on every exit, exceptions included, so a finished or failed sign-in never
                // stays registered as the pending one.
                ReleasePendingCallback(callback);
            }
        }

        public async Task<SendOtpResponse> SendOtpAsync(string email)
        {
            // The server reply is returned as is, whether it succeeded or not. Only a null reply
            // is replaced by a failed response.
            var response = await _apiClient.SendPostRequest<SendOtpRequest, SendOtpResponse>(SendOtpEndpoint, new SendOtpRequest { Email = email });
            return response ?? Failed<SendOtpResponse>(null, null);
        }

        public async Task<OAuthTokenResponse> VerifyOtpAsync(string email, string code)
        {
            // The handoff token and earlier device id are attached as in the browser flow. They
            // are cleared only after CompleteSignInAsync has stored the session.
            var session = await _apiClient.SendPostRequest<VerifyOtpRequest, AuthSessionResponse>(VerifyOtpEndpoint, new VerifyOtpRequest
            {
                Email = email,
                Code = code,
                HandoffToken = await GetHandoffTokenAsync(),
                PreviousDeviceUniqueIdentifier = _deviceIdMigration?.PreviousDeviceUniqueIdentifier,
            });

            return await CompleteSignInAsync(session, "otp");
        }

        /// <summary>
        /// Keeps the session of a successful sign-in and reports it: new account, trial started,
        /// plan required, or logged in.
        /// </summary>
        private async Task<OAuthTokenResponse> CompleteSignInAsync(AuthSessionResponse? session, string method)
        {
            // A null reply, meaning the request produced no body, becomes a generic failure.
            if (session is null)
                return Failed<OAuthTokenResponse>(null, null);

            // A sign-in counts only when the reply has success, an access token and a user id.
            // Otherwise the server's reply is returned with Success forced to false, so a success
            // flag without a token is never treated as signed in.
            if (!session.Success || string.IsNullOrWhiteSpace(session.AccessToken) || string.IsNullOrWhiteSpace(session.User?.Id))
            {
                AuthTelemetry.Event("login_failed", ("method", method), ("result_code", session.ResultCode));
                session.Success = false;
                return session;
            }

            // The session is stored before any event fires, so handlers of
            // PaywallNavigationRequired or LoginStatusChanged already find the new tokens in the
            // licence.
            var stored = ApplySession(session, "login");
            // If the licence cannot be written, the sign-in fails with the store's message.
            // ApplySession then returned before updating the account, the add-ons or the tenant.
            if (!stored.Success)
            {
                session.Success = false;
                session.Message = stored.Message;
                return session;
            }

            // The server has taken the attribution token and the earlier device id.
            if (_handoffTokenStore is not null)
            {
                // A failed deletion is ignored, and the sign-in still succeeds.
                try { await _handoffTokenStore.DeleteAsync(); } catch { }
            }
            _deviceIdMigration?.Complete();

            AuthTelemetry.Event("login_succeeded", ("method", method), ("new_user", session.IsNewUser), ("paywall_required", session.PaywallRequired));

            if (session.IsNewUser)
            {
                NewUserSignedUp?.Invoke();
                // A trial counts as started when the reply's trial has days left or its
                // subscription is a trial. Example: RemainingDays 0 with no trial subscription
                // raises only NewUserSignedUp.
                if (session.Trial is { RemainingDays: > 0 } || session.Subscription?.IsTrial == true)
                    NewUserTrialStarted?.Invoke();
            }

            if (session.PaywallRequired)
            {
                // The tokens are kept but the user stays logged out. AutoLoginAsync and
                // CheckAndCompletePaywallAsync both read this flag.
                lock (_stateLock) _paywallPending = true;
                PaywallNavigationRequired?.Invoke(session);
                return session;
            }

            lock (_stateLock) _paywallPending = false;
            // SetLoggedIn does nothing when the user is already logged in, so signing in again
            // raises no second LoginStatusChanged.
            SetLoggedIn(true);
            return session;
        }

        // ── Start-up ─────────────────────────────────────────────────────────

        /// <summary>
        /// Resumes the stored session: renews it with the server, or, when the server cannot be
        /// reached, keeps it until its access token expires. Ends the start-up flow in any case.
        /// </summary>
        public async Task AutoLoginAsync()
        {
            // A second call made while a run is in progress returns at once. It raises no progress
            // event and does not wait for the first run.
            if (Interlocked.Exchange(ref _autoLoginRunning, 1) == 1)
                return;

            var sw = Stopwatch.StartNew();
            string stage = "conn_init";
            // The outcome starts as failed, so the exception path still reports a result.
            string outcome = "failed";
            RaiseAutoLoginProgress(stage, null, sw);

            using var releaseCts = new CancellationTokenSource();
            // Not awaited: this is a 20-second timer that lets the login screen go if this run is
            // slow, and it is cancelled in finally. The lambda reads the current stage, so the
            // release event names the stage actually reached.
            _ = ReleaseUiLaterAsync(() => stage, sw, releaseCts.Token);

            try
            {
                var token = _licenseManager.Current?.LicenseData;
                // No usable stored session. Nothing is cleared; the user just stays logged out.
                if (token is null || string.IsNullOrWhiteSpace(token.AccessToken) || string.IsNullOrWhiteSpace(token.User?.Id))
                {
                    outcome = "no_session";
                }
                else if (!IsInternetConnected)
                {
                    stage = "offline";
                    // Offline, the stored session is judged by its expiry alone, without
                    // contacting the server.
                    outcome = ResumeOffline(token) ? "offline_session" : "offline_expired";
                }
                else
                {
                    stage = "refresh";
                    RaiseAutoLoginProgress(stage, null, sw);
                    // A successful refresh has already stored the new reply and updated
                    // _paywallPending before the check below reads it.
                    var refreshed = await RefreshTokenAsync();
                    if (refreshed.Success)
                    {
                        bool paywallPending;
                        lock (_stateLock) paywallPending = _paywallPending;
                        if (paywallPending)
                        {
                            outcome = "paywall_required";
                        }
                        else
                        {
                            SetLoggedIn(true);
                            outcome = "logged_in";
                        }
                    }
                    else if (LastRefreshFailedTransiently)
                    {
                        // A transient refresh failure falls back to the same offline rule. The
                        // stored tokens stay for a later attempt.
                        outcome = ResumeOffline(token) ? "offline_session" : "offline_expired";
                    }
                    else
                    {
                        // The server refused the refresh, or there was no refresh token, so the
                        // stored session is wiped. LoginStatusChanged fires if the user had been
                        // logged in.
                        ClearLocalSession();
                        outcome = "session_expired";
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is traced and reported as failed. The stored session is left
                // untouched.
                Trace.WriteLine($"[AUTH] auto login hatasi: {ex.GetType().Name}: {ex.Message}");
                outcome = "failed";
            }
            finally
            {
                // Cancelling the timer first normally makes it exit through
                // OperationCanceledException. If it has already fired, this run still reports its
                // own outcome afterwards.
                releaseCts.Cancel();
                IsAppStartupFlowEnded = true;
                // Reset before the final event, so a handler of that event can start another auto
                // login.
                Interlocked.Exchange(ref _autoLoginRunning, 0);
                RaiseAutoLoginProgress(stage, outcome, sw);
            }
        }

        /// <summary>
        /// Without the server a stored session counts only while its access token has not
        /// expired, and only when it was not waiting for a plan.
        /// </summary>
        private bool ResumeOffline(LocalTokenInfo token)
        {
            // An expiry equal to now already counts as expired. Non-UTC times are converted first;
            // the default DateTime that ApplySession can store always fails this check.
            if (token.ExpiresAt.ToUniversalTime() <= DateTime.UtcNow)
                return false;
            // With no plan, subscription or trial stored, the session is treated like a
            // paywall-pending sign-in. Offline start-up leaves it logged out, but it is not
            // cleared.
            if (token.Plan is null && token.Subscription is null && token.Trial is null)
                return false;

            SetLoggedIn(true);
            return true;
        }

        private async Task ReleaseUiLaterAsync(Func<string> stage, Stopwatch sw, CancellationToken ct)
        {
            try
            {
                // AutoLoginAsync cancels this when it finishes first, and that cancellation is the
                // normal exit.
                await Task.Delay(AutoLoginUiReleaseAfter, ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // The flag check makes this a no-op if the run ended just as the delay elapsed.
            if (IsAppStartupFlowEnded)
                return;
            IsAppStartupFlowEnded = true;
            RaiseAutoLoginProgress(stage(), "ui_released", sw);
        }

        private void RaiseAutoLoginProgress(string stage, string? outcome, Stopwatch sw)
        {
            try
            {
                // Reports milliseconds since the run began. A release after the 20-second wait,
                // for example, reports about 20000.
                AutoLoginProgress?.Invoke(this, new AutoLoginProgressEventArgs(stage, outcome, sw.ElapsedMilliseconds));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[AUTH] AutoLoginProgress dinleyicisi hata verdi: {ex.GetType().Name}");
            }
        }

        // ── Session ──────────────────────────────────────────────────────────

        public async Task<BasicResponse> RefreshTokenAsync()
        {
            // The refresh token comes from the stored licence. Without one there is no session,
            // and the failure is marked as not transient, so AutoLoginAsync clears the stored
            // data.
            var refreshToken = _licenseManager.Current?.LicenseData?.RefreshToken;
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                LastRefreshFailedTransiently = false;
                return new BasicResponse(false, "No refresh token");
            }

            // The outcome wrapper keeps the failure kind, which is what separates a transient
            // failure from a final one below.
            var outcome = await _apiClient.SendPostRequestWithOutcomeAsync<RefreshTokenRequest, AuthSessionResponse>(
                RefreshTokenEndpoint, new RefreshTokenRequest { RefreshToken = refreshToken! });
            var session = outcome.Response;

            if (session is null || !session.Success || string.IsNullOrWhiteSpace(session.AccessToken))
            {
                // Server rejections and transport failures both land here. Only the failure kind
                // tells them apart.
                LastRefreshFailedTransiently = IsTransient(outcome);
                return new BasicResponse(false, session?.Message ?? string.Empty);
            }

            LastRefreshFailedTransiently = false;
            // Set before storing, so the paywall state follows the server on every refresh, in
            // both directions.
            lock (_stateLock) _paywallPending = session.PaywallRequired;
            // The refreshed reply replaces the stored licence. This does not change IsLoggedin by
            // itself; the caller decides.
            var stored = ApplySession(session, "refresh");
            return new BasicResponse(stored.Success, stored.Message ?? string.Empty);
        }

        public async Task<bool> RefreshUserInfoAsync()
        {
            // With no stored access token there is no session to ask about, so no request is made.
            if (string.IsNullOrWhiteSpace(_licenseManager.Current?.LicenseData?.AccessToken))
                return false;

            // The reply carries no tokens, so ApplySession keeps the stored tokens and replaces
            // the profile, plan, credits and add-ons.
            var info = await _apiClient.SendPostRequest<AuthSessionResponse>(UserInfoEndpoint);
            if (info is null || !info.Success)
                return false;

            if (!ApplySession(info, "userinfo").Success)
                return false;

            // Raised only after the new data has been stored.
            UserInfoRefreshed?.Invoke();
            return true;
        }

        public async Task<StatusCheckResponse> StatusCheckAsync()
        {
            var outcome = await _apiClient.SendPostRequestWithOutcomeAsync<StatusCheckResponse>(StatusCheckEndpoint);
            // A call that never reached the server says nothing about the session.
            if (outcome.Response is null || (outcome.FailureKind != FailureKind.Unknown && !outcome.ReachedServer))
                throw new HttpRequestException($"Status check did not reach the server ({outcome.FailureKind}).");

            // Only replies that reached the server are reported, whether they call the session
            // valid or not.
            StatusCheckCompleted?.Invoke(this, outcome.Response);
            return outcome.Response;
        }

        public async Task<bool> RecheckSessionAsync(string reason)
        {
            // Only a logged-in session is checked. Signed-out or paywall-pending states return
            // false without sending a request.
            if (!IsLoggedin)
                return false;

            StatusCheckResponse status;
            try
            {
                status = await StatusCheckAsync();
            }
            catch (Exception ex)
            {
                // Unreachable server: the session is kept as it is.
                AuthTelemetry.Event("session_recheck_unreachable", ("reason", reason), ("error", ex.GetType().Name));
                // Returns the current flag unchanged, since nothing was cleared.
                return IsLoggedin;
            }

            AuthTelemetry.Event("session_recheck", ("reason", reason), ("valid", status.Success), ("result_code", status.ResultCode));
            if (status.Success)
                return true;

            // A reply from the server that calls the session invalid triggers a full logout, on
            // the server and on this device.
            await LogoutAsync();
            return false;
        }

        public async Task<bool> CheckAndCompletePaywallAsync()
        {
            if (string.IsNullOrWhiteSpace(_licenseManager.Current?.LicenseData?.AccessToken))
                return false;

            // This is the same user-info call as RefreshUserInfoAsync. A reply that still requires
            // a plan changes nothing and returns false, so the method can simply be called again
            // later.
            var info = await _apiClient.SendPostRequest<AuthSessionResponse>(UserInfoEndpoint);
            if (info is null || !info.Success || info.PaywallRequired)
                return false;

            if (!ApplySession(info, "paywall").Success)
                return false;

            // Cleared only after the reply is stored. SetLoggedIn then raises LoginStatusChanged
            // and registers the push token.
            lock (_stateLock) _paywallPending = false;
            UserInfoRefreshed?.Invoke();
            SetLoggedIn(true);
            return true;
        }

        public async Task LogoutAsync()
        {
            // The server logout is tried only when a stored access token exists, and a failure
            // there is only traced. Local clearing always follows.
            if (!string.IsNullOrWhiteSpace(_licenseManager.Current?.LicenseData?.AccessToken))
            {
                try
                {
                    await _apiClient.SendPostRequest<ApiResponse>(LogoutEndpoint);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[AUTH] sunucu cikisi yapilamadi: {ex.GetType().Name}");
                }
            }

            ClearLocalSession();

            if (_revenueCat is not null)
            {
                // Errors from this logout are ignored.
                try { await _revenueCat.LogoutAsync(); } catch { }
            }
        }

        public void RequestForceUpdate()
        {
            // The flag is set before the event, so handlers and later readers both see it.
            IsForceUpdatePending = true;
            AuthTelemetry.Event("force_update_required");
            ForceUpdateRequired?.Invoke();
        }

        // ── Signed pages ─────────────────────────────────────────────────────

        public async Task<PaywallUrlResponse> GetSubscriptionPaywallUrlAsync(string? targetPlan = null)
            => await _apiClient.SendPostRequest<PaywallUrlRequest, PaywallUrlResponse>(SubscriptionPaywallEndpoint, new PaywallUrlRequest { TargetPlan = targetPlan })
               ?? Failed<PaywallUrlResponse>(null, null);

        /// <summary>
        /// Like the other signed-page calls, this returns the server reply as is. Only a null reply
        /// is replaced by a failure with status BadRequest.
        /// </summary>
        public async Task<PaywallUrlResponse> GetCreditsPaywallUrlAsync()
            => await _apiClient.SendPostRequest<PaywallUrlResponse>(CreditsPaywallEndpoint)
               ?? Failed<PaywallUrlResponse>(null, null);

        public async Task<PaywallUrlResponse> GetManageSubscriptionUrlAsync()
            => await _apiClient.SendPostRequest<PaywallUrlResponse>(ManageSubscriptionEndpoint)
               ?? Failed<PaywallUrlResponse>(null, null);

        public async Task<SignedLinkResponse> GetSignedLinkUrlAsync(string target)
            => await _apiClient.SendPostRequest<SignedLinkRequest, SignedLinkResponse>(SignedLinkEndpoint, new SignedLinkRequest { Target = target })
               ?? Failed<SignedLinkResponse>(null, null);

        // ── Private ──────────────────────────────────────────────────────────

        /// <summary>
        /// Stores a session or user-info reply as the device licence and the account, and applies
        /// its timed add-ons and temporary seat. Tokens missing from the reply (user info) are
        /// kept from the stored licence.
        /// </summary>
        private BasicResponse ApplySession(AuthSessionResponse session, string source)
        {
            // The previous licence supplies whatever the reply leaves out, namely the user id and
            // the tokens.
            var previous = _licenseManager.Current?.LicenseData;
            // A reply with an access token replaces all three token fields together; a reply
            // without one keeps all three from before. Tokens and expiry therefore always come
            // from the same source.
            bool hasTokens = !string.IsNullOrWhiteSpace(session.AccessToken);

            // Profile fields always come from the reply, even when they are null.
            var user = new LocalUserInfo
            {
                Id = session.User?.Id ?? previous?.User?.Id ?? string.Empty,
                Email = session.Email,
                FirstName = session.FirstName,
                LastName = session.LastName,
                AvatarUrl = session.AvatarUrl,
                PreferredLanguage = session.PreferredLanguage,
            };

            // With no token in the reply and no previous licence, the expiry is DateTime's
            // default, which ResumeOffline treats as expired.
            var token = new LocalTokenInfo
            {
                Success = true,
                AccessToken = hasTokens ? session.AccessToken! : previous?.AccessToken ?? string.Empty,
                RefreshToken = hasTokens ? session.RefreshToken : previous?.RefreshToken,
                ExpiresAt = hasTokens ? session.ExpiresAt : previous?.ExpiresAt ?? default,
                Credits = session.Credits,
                User = user,
                Subscription = session.SubscriptionDetails,
                Trial = TrialOf(session),
                Plan = session.Plan,
            };

            // The licence is written first. If that fails, the account, add-ons, subscription
            // origin and tenant are left as they were.
            var stored = _licenseManager.SetValues(token, remember: true);
            if (!stored.Success)
            {
                Trace.WriteLine($"[AUTH] {source}: lisans kaydedilemedi: {stored.Message}");
                return stored;
            }

            _accountInfoManager.SetValues(new AccountInfo
            {
                UserId = user.Id,
                Email = user.Email,
                Name = user.FirstName,
                Surname = user.LastName,
                AvatarUrl = user.AvatarUrl,
                IsTesterUser = session.IsTesterUser,
            });

            CurrentSubscriptionOrigin = session.Subscription?.Origin;
            CurrentSubscriptionStore = session.Subscription?.Store;

            // Add-on grants and the temporary seat are replaced from every stored reply, including
            // refresh and user-info replies.
            FeatureAddOnGrants.Apply(session.FeatureAddOns, source);
            TemporaryCapacityLimit.Apply(session.TemporaryCapacity, source);

            // The tenant is recomputed next. During a sign-in it stays null until SetLoggedIn
            // runs, because it requires _isLoggedIn.
            lock (_stateLock) _serverOrganizationId = session.OrganizationId;
            UpdateTenantContext();
            return stored;
        }

        private static LocalTrialInfo? TrialOf(AuthSessionResponse session)
        {
            // An explicit end date wins. Example: TrialEndsAt set with no Trial object stores
            // RemainingDays 0.
            if (session.TrialEndsAt is { } endsAt)
                return new LocalTrialInfo { TrialEndsAt = endsAt, RemainingDays = session.Trial?.RemainingDays ?? 0 };
            // Otherwise the end date is today's UTC date plus the remaining days. Example: 5
            // remaining days gives midnight UTC five days after today.
            if (session.Trial is { } trial)
                return new LocalTrialInfo { TrialEndsAt = DateTime.UtcNow.Date.AddDays(trial.RemainingDays), RemainingDays = trial.RemainingDays };
            // A reply with no trial data stores no trial.
            return null;
        }

        /// <summary>
        /// Forgets the session on this device: licence, account cache, add-ons, temporary seat.
        /// </summary>
        private void ClearLocalSession()
        {
            // Storage is cleared before the flag changes, so LoginStatusChanged(false) handlers
            // already find no licence.
            _licenseManager.Clear();
            (_accountInfoManager as AccountInfoManager)?.Clear();
            FeatureAddOnGrants.Clear();
            TemporaryCapacityLimit.Clear();
            CurrentSubscriptionOrigin = null;
            CurrentSubscriptionStore = null;
            lock (_stateLock)
            {
                _paywallPending = false;
                _serverOrganizationId = null;
            }
            SetLoggedIn(false);
        }

        private void SetLoggedIn(bool loggedIn)
        {
            lock (_stateLock)
            {
                // An unchanged state returns here: no tenant update, no event, no push
                // registration.
                if (_isLoggedIn == loggedIn)
                    return;
                _isLoggedIn = loggedIn;
            }

            // The tenant is recomputed after the flag changes, so TenantChanged fires before
            // LoginStatusChanged.
            UpdateTenantContext();
            Trace.WriteLine($"[AUTH] oturum durumu: {(loggedIn ? "giris yapildi" : "cikis yapildi")}");
            LoginStatusChanged?.Invoke(this, loggedIn);

            if (!loggedIn)
                return;

            // On each transition to logged in, the user id goes to the optional _revenueCat
            // service and the pending push token is sent. Neither call is awaited.
            var userId = _licenseManager.Current?.LicenseData?.User?.Id;
            if (_revenueCat is not null && !string.IsNullOrWhiteSpace(userId))
                _ = _revenueCat.LoginAsync(userId!);
            _ = SendPushTokenAsync();
        }

        /// <summary>
        /// The tenant is the signed-in user with the organization chosen on this device, else the
        /// one the server named; none while signed out.
        /// </summary>
        private void UpdateTenantContext()
        {
            TenantContext? next = null;
            bool changed;
            lock (_stateLock)
            {
                var userId = _licenseManager.Current?.LicenseData?.User?.Id;
                if (_isLoggedIn && !string.IsNullOrWhiteSpace(userId))
                {
                    // Example: a device choice of org-b beats a server value of org-a; with no
                    // stored choice, org-a is used. Both can be null, which leaves the tenant
                    // without an organization.
                    var organizationId = _selectedOrganizationStore?.Get(userId!) ?? _serverOrganizationId;
                    next = new TenantContext(userId, organizationId);
                }

                // The comparison uses TenantContext's Equals, so TenantChanged fires only when
                // that reports a difference, including a change to or from null.
                changed = !Equals(_tenantContext, next);
                _tenantContext = next;
            }

            if (changed)
                TenantChanged?.Invoke(this, next);
        }

        private async Task SendPushTokenAsync()
        {
            string? token;
            lock (_pushLock) token = _pushToken;
            // Skips when there is no token or the user is not logged in, which includes
            // paywall-pending sign-ins.
            if (string.IsNullOrWhiteSpace(token) || !IsLoggedin)
                return;

            try
            {
                // A failed send is traced and not retried. The next transition to logged in, or
                // the next token received, sends again.
                await _apiClient.SendPostRequest<PushTokenRequest, ApiResponse>(PushTokenEndpoint, new PushTokenRequest { Token = token! });
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[AUTH] push token gonderilemedi: {ex.GetType().Name}");
            }
        }

        /// <summary>
        /// Every other rejection is ignored here, as is any rejection that has no numeric result
        /// code.
        /// </summary>
        private void OnRequestRejected(object? sender, RequestRejectedEventArgs e)
        {
            // The server names support-session rejections with their result code name.
            if (e.ResultCode is int code && e.ResultCodeName?.StartsWith("SupportSession", StringComparison.Ordinal) == true)
                SupportSessionRejected?.Invoke(code, e.Message);
        }

        private async Task<string?> GetHandoffTokenAsync()
        {
            // A missing store and a failed read both give null, and the sign-in goes on without
            // the token.
            if (_handoffTokenStore is null)
                return null;
            try
            {
                return await _handoffTokenStore.GetAsync();
            }
            catch
            {
                return null;
            }
        }

        private static void ReleasePendingCallback(TaskCompletionSource<string?> callback)
        {
            lock (_oauthLock)
            {
                // The slot is cleared only if it still holds this sign-in's source. A newer
                // sign-in's source is left in place.
                if (ReferenceEquals(_pendingOAuthCallback, callback))
                    _pendingOAuthCallback = null;
            }
            // Completing with null ends an await that is still waiting. If a result was already
            // set, this does nothing.
            callback.TrySetResult(null);
        }

        /// <summary>
        /// No network, timeout, transport failure, 5xx, rate limit or maintenance: try again later.
        /// </summary>
        private static bool IsTransient<T>(ApiCallOutcome<T> outcome) where T : ApiResponse
            => outcome.FailureKind is FailureKind.NoNetwork or FailureKind.Timeout or FailureKind.Transport
                or FailureKind.ServerError or FailureKind.RateLimited or FailureKind.MaintenanceMode;

        /// <summary>
        /// Builds a local failure. With no status given it uses BadRequest, and with no message an
        /// empty string.
        /// </summary>
        private static T Failed<T>(string? message, System.Net.HttpStatusCode? statusCode) where T : ApiResponse, new()
            => new T { Success = false, Message = message ?? string.Empty, StatusCode = statusCode ?? System.Net.HttpStatusCode.BadRequest };

        private static Dictionary<string, string> ParseQuery(string url)
        {
            // Keys ignore case and a later duplicate key overwrites an earlier one. A URL that is
            // not absolute gives an empty result, which the caller rejects as having no code.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return result;

            foreach (var part in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? part : part[..eq]);
                // Values turn '+' into a space before unescaping, as in form encoding, while '%2B'
                // still decodes to '+'. Keys are unescaped without the plus rule.
                string value = eq < 0 ? string.Empty : Uri.UnescapeDataString(part[(eq + 1)..].Replace('+', ' '));
                result[key] = value;
            }
            return result;
        }

        /// <summary>
        /// Cryptographically random bytes, base64url-encoded. n bytes give ceil(4n/3) characters:
        /// 32 bytes give 43 and 64 bytes give 86.
        /// </summary>
        private static string RandomUrlToken(int bytes) => Base64Url(RandomNumberGenerator.GetBytes(bytes));

        /// <summary>
        /// The PKCE S256 challenge is the SHA-256 of the verifier's ASCII bytes, base64url-encoded,
        /// which is always 43 characters.
        /// </summary>
        private static string CodeChallenge(string codeVerifier) => Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));

        /// <summary>
        /// Base64url without padding: '+' becomes '-', '/' becomes '_', and trailing '=' characters
        /// are removed.
        /// </summary>
        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
