/*
 * Connects the tenant's Stripe account through OAuth run by the server, or takes manual
 * credentials, and holds the result in memory for the payment services. AuthorizeAsync gets the
 * authorize URL for a random state, opens it in the browser and waits up to five minutes for
 * HandleOAuthCallback to pass the redirect through a static slot. The server then exchanges the
 * code, and the tokens go into the event settings, which TryLoadStoredTokenAsync and RevokeAsync
 * read and clear. Every account change goes through SetAccount, which raises AuthorizationChanged.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Enums;
using GalriVio.Client.PaymentLibrary.Interfaces;
using GalriVio.PaymentLibrary.Core;
using GalriVio.PaymentLibrary.Core.Constants;
using GalriVio.PaymentLibrary.Core.Models.Stripe;

namespace GalriVio.Client.PaymentLibrary.Services;

/// <summary>
/// Stripe Connect through the GalriVio server: the server gives the authorize page, the browser
/// comes back to the app's "stripe-connect" callback with a code, and the server trades the code
/// for the account's tokens. Tokens are kept in the current event's settings, reached through
/// the callbacks given to the constructor and only while an event is selected.
/// </summary>
public class StripeConnectOAuthService : IStripeConnectOAuthService
{
    /// <summary>How long the browser flow may take before the authorization is given up.</summary>
    private static readonly TimeSpan CallbackTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// These are static so that the static callback handler can reach the waiting authorization.
    /// The slot holds at most one pending authorization, the lock guards each read-and-swap of it,
    /// and a newer AuthorizeAsync replaces an older one.
    /// </summary>
    private static readonly object _callbackLock = new();
    private static TaskCompletionSource<string?>? _pendingCallback;

    /// <summary>
    /// The app's URL scheme; a callback of another scheme is not ours and is ignored. Unset, any
    /// scheme is taken.
    /// </summary>
    public static Func<string>? ReturnSchemeProvider { get; set; }

    private readonly IApiClientService _apiClient;
    /// <summary>
    /// Settings callbacks for the current event; every call to them below is made only after
    /// _isEventSelected has returned true.
    /// </summary>
    private readonly Func<string, string?> _getSetting;
    private readonly Func<string, string, Task> _saveSetting;
    private readonly Func<string, Task> _removeSetting;
    private readonly Func<Task> _forceSave;
    private readonly Func<bool> _isEventSelected;

    public StripeConnectOAuthService(
        IApiClientService apiClient,
        Func<string, string?> getSetting,
        Func<string, string, Task> saveSetting,
        Func<string, Task> removeSetting,
        Func<Task> forceSave,
        Func<bool> isEventSelected)
    {
        _apiClient = apiClient;
        _getSetting = getSetting;
        _saveSetting = saveSetting;
        _removeSetting = removeSetting;
        _forceSave = forceSave;
        _isEventSelected = isEventSelected;
    }

    public event EventHandler? AuthorizationChanged;

    public bool IsAuthorized { get; private set; }

    public string? ConnectedAccountId { get; private set; }

    public string? AccessToken { get; private set; }

    public StripeConnectErrorCode LastErrorCode { get; private set; }

    public string? LastErrorMessage { get; private set; }

    /// <summary>
    /// The "stripe-connect" path handler: hands the redirect URL (with code and state, or error)
    /// to the authorization waiting for it.
    /// </summary>
    public static void HandleOAuthCallback(string url)
    {
        var scheme = ReturnSchemeProvider?.Invoke();
        if (!string.IsNullOrEmpty(scheme) && !url.StartsWith(scheme + "://", StringComparison.OrdinalIgnoreCase))
            return;

        TaskCompletionSource<string?>? pending;
        // The slot is taken and emptied in one step, so a second redirect for the same
        // authorization finds null and is dropped; the task is completed outside the lock.
        lock (_callbackLock)
        {
            pending = _pendingCallback;
            _pendingCallback = null;
        }
        pending?.TrySetResult(url);
    }

    /// <summary>
    /// Clears the last error first, so a success leaves None; each handled failure returns false
    /// through Fail with code and message set. Exceptions thrown by the API client are not caught
    /// here.
    /// </summary>
    public async Task<bool> AuthorizeAsync()
    {
        LastErrorCode = StripeConnectErrorCode.None;
        LastErrorMessage = null;

        string state = RandomToken();
        // RunContinuationsAsynchronously keeps the rest of this method from running inline inside
        // the TrySetResult call that completes it.
        var callback = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        TaskCompletionSource<string?>? previous;
        lock (_callbackLock)
        {
            previous = _pendingCallback;
            _pendingCallback = callback;
        }
        // An earlier authorization still waiting ends without a redirect.
        previous?.TrySetResult(null);

        try
        {
            var authorize = await _apiClient.SendPostRequestWithOutcomeAsync<StripeAuthorizeUrlRequest, StripeAuthorizeUrlResponse>(
                PaymentEndpoints.StripeConnectAuthorizeUrl, new StripeAuthorizeUrlRequest { State = state });
            // A response that never reached the server is classed as Network; one from the server
            // is classed by its message, even when only the URL was blank.
            if (!authorize.Response.Success || string.IsNullOrWhiteSpace(authorize.Response.Url))
                return Fail(authorize.ReachedServer, authorize.Response);

            try
            {
                Process.Start(new ProcessStartInfo(authorize.Response.Url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                return Fail(StripeConnectErrorCode.Unknown, ex.Message);
            }

            // The delay is not cancelled when the callback wins; WhenAny just stops watching it. A
            // null redirect, from a newer AuthorizeAsync taking the slot, and a timeout both end
            // as Unknown with no message.
            var finished = await Task.WhenAny(callback.Task, Task.Delay(CallbackTimeout));
            string? redirect = finished == callback.Task ? await callback.Task : null;
            if (redirect is null)
                return Fail(StripeConnectErrorCode.Unknown, null);

            // A description is preferred over the bare error for both the message and its class;
            // error=access_denied with no description gives the message access_denied, which
            // Classify maps to Unknown.
            var query = ParseQuery(redirect);
            if (query.TryGetValue("error", out var error))
            {
                query.TryGetValue("error_description", out var description);
                var message = string.IsNullOrEmpty(description) ? error : description;
                return Fail(Classify(message), message);
            }
            query.TryGetValue("code", out var code);
            query.TryGetValue("state", out var returnedState);
            // Only the redirect of this authorization counts.
            if (string.IsNullOrEmpty(code) || !string.Equals(returnedState, state, StringComparison.Ordinal))
                return Fail(StripeConnectErrorCode.InvalidAuthorizationCode, null);

            var exchange = await _apiClient.SendPostRequestWithOutcomeAsync<StripeExchangeTokenRequest, StripeExchangeTokenResponse>(
                PaymentEndpoints.StripeConnectExchangeToken, new StripeExchangeTokenRequest { Code = code });
            var tokens = exchange.Response;
            // Success alone is not enough: an access token and an account id must both be present
            // before anything is stored.
            if (!tokens.Success || string.IsNullOrEmpty(tokens.AccessToken) || string.IsNullOrEmpty(tokens.StripeUserId))
                return Fail(exchange.ReachedServer, tokens);

            // A missing refresh token or publishable key is stored as an empty string. With no
            // event selected nothing is stored, yet the account below is still held in memory.
            await StoreAsync(
                (PaymentSettingsKeys.StripeConnectAccessToken, tokens.AccessToken),
                (PaymentSettingsKeys.StripeConnectRefreshToken, tokens.RefreshToken ?? string.Empty),
                (PaymentSettingsKeys.StripeConnectAccountId, tokens.StripeUserId),
                (PaymentSettingsKeys.StripeConnectPublishableKey, tokens.PublishableKey ?? string.Empty));

            SetAccount(tokens.AccessToken, tokens.StripeUserId, authorized: true);
            return true;
        }
        finally
        {
            // Clears the slot only if it still holds this authorization, so a newer AuthorizeAsync
            // that replaced it keeps waiting.
            lock (_callbackLock)
            {
                if (_pendingCallback == callback)
                    _pendingCallback = null;
            }
        }
    }

    public Task TryLoadStoredTokenAsync()
    {
        if (!_isEventSelected())
            return Task.CompletedTask;

        var token = _getSetting(PaymentSettingsKeys.StripeConnectAccessToken);
        var accountId = _getSetting(PaymentSettingsKeys.StripeConnectAccountId);
        // Token and account id must both be stored. When they are not, an OAuth account is
        // dropped, while manual credentials (IsAuthorized false) stay as they are.
        if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(accountId))
            SetAccount(token, accountId, authorized: true);
        else if (IsAuthorized)
            // The event now selected has no connected account.
            SetAccount(null, null, authorized: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A failed deauthorization on the server is noted in LastErrorMessage; the tokens are
    /// forgotten here all the same.
    /// </summary>
    public async Task RevokeAsync()
    {
        // Manual credentials also fill ConnectedAccountId, so when not authorized the account
        // comes from the stored settings instead; with no event selected nothing is sent to the
        // server.
        string? accountId = ConnectedAccountId;
        if (!IsAuthorized)
            accountId = _isEventSelected() ? _getSetting(PaymentSettingsKeys.StripeConnectAccountId) : null;
        if (!string.IsNullOrEmpty(accountId))
        {
            var outcome = await _apiClient.SendPostRequestWithOutcomeAsync<StripeDeauthorizeRequest, StripeDeauthorizeResponse>(
                PaymentEndpoints.StripeConnectDeauthorize, new StripeDeauthorizeRequest { StripeUserId = accountId });
            if (!outcome.Response.Success)
                LastErrorMessage = outcome.Response.Message;
        }

        // Stored tokens are removed only for a selected event, but memory is cleared regardless,
        // which also drops manual credentials.
        if (_isEventSelected())
        {
            await _removeSetting(PaymentSettingsKeys.StripeConnectAccessToken);
            await _removeSetting(PaymentSettingsKeys.StripeConnectRefreshToken);
            await _removeSetting(PaymentSettingsKeys.StripeConnectAccountId);
            await _removeSetting(PaymentSettingsKeys.StripeConnectPublishableKey);
            await _forceSave();
        }

        SetAccount(null, null, authorized: false);
    }

    public void SetManualCredentials(string secretKey, string accountId)
        => SetAccount(secretKey, accountId, authorized: false);

    public void ClearCredentials()
        => SetAccount(null, null, authorized: false);

    /// <summary>
    /// The event fires even when nothing changes, such as ClearCredentials with no account held.
    /// </summary>
    private void SetAccount(string? accessToken, string? accountId, bool authorized)
    {
        AccessToken = accessToken;
        ConnectedAccountId = accountId;
        IsAuthorized = authorized;
        AuthorizationChanged?.Invoke(this, EventArgs.Empty);
    }

    private async Task StoreAsync(params (string Key, string Value)[] entries)
    {
        if (!_isEventSelected())
            return;
        foreach (var (key, value) in entries)
            await _saveSetting(key, value);
        await _forceSave();
    }

    /// <summary>
    /// Only a message from the server is classified; an unreached server gives Network but keeps
    /// its message for the operator.
    /// </summary>
    private bool Fail(bool reachedServer, ApiResponse response)
        => Fail(reachedServer ? Classify(response.Message) : StripeConnectErrorCode.Network, response.Message);

    private bool Fail(StripeConnectErrorCode code, string? message)
    {
        LastErrorCode = code;
        LastErrorMessage = message;
        return false;
    }

    /// <summary>Reads the kind of failure from Stripe's message.</summary>
    private static StripeConnectErrorCode Classify(string? message)
    {
        // Checks run in this order, so a message naming both live mode and Connect counts as a
        // mode mismatch. 'Connect is not enabled for this platform' contains Connect and enable
        // and gives ConnectNotEnabled.
        if (string.IsNullOrEmpty(message))
            return StripeConnectErrorCode.Unknown;
        if (message.Contains("livemode", StringComparison.OrdinalIgnoreCase)
            || message.Contains("live mode", StringComparison.OrdinalIgnoreCase)
            || message.Contains("test mode", StringComparison.OrdinalIgnoreCase))
            return StripeConnectErrorCode.TestLiveModeMismatch;
        if (message.Contains("Connect", StringComparison.OrdinalIgnoreCase)
            && (message.Contains("enable", StringComparison.OrdinalIgnoreCase)
                || message.Contains("platform", StringComparison.OrdinalIgnoreCase)))
            return StripeConnectErrorCode.ConnectNotEnabled;
        if (message.Contains("invalid_grant", StringComparison.OrdinalIgnoreCase)
            || message.Contains("authorization code", StringComparison.OrdinalIgnoreCase))
            return StripeConnectErrorCode.InvalidAuthorizationCode;
        return StripeConnectErrorCode.Unknown;
    }

    /// <summary>
    /// Reads only the part between '?' and an optional '#'. '+' becomes a space before
    /// percent-decoding, keys ignore case, a repeated key keeps its last value and a key without
    /// '=' gets an empty value; '?code=a%2Bb&amp;state=x' gives code 'a+b'.
    /// </summary>
    private static Dictionary<string, string> ParseQuery(string url)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int start = url.IndexOf('?');
        if (start < 0)
            return result;
        int end = url.IndexOf('#', start);
        var query = end < 0 ? url[(start + 1)..] : url[(start + 1)..end];
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            var key = Uri.UnescapeDataString((eq < 0 ? pair : pair[..eq]).Replace('+', ' '));
            var value = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair[(eq + 1)..].Replace('+', ' '));
            result[key] = value;
        }
        return result;
    }

    /// <summary>
    /// 24 random bytes give 48 lowercase hex characters, used as the OAuth state.
    /// </summary>
    private static string RandomToken()
        => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
}
