using GalriVio.Client.PaymentLibrary.Enums;

namespace GalriVio.Client.PaymentLibrary.Interfaces;

/// <summary>
/// The Stripe account the tenant's payments go to: connected by Stripe Connect OAuth through the
/// GalriVio server, or given by hand (secret key and account id).
/// </summary>
public interface IStripeConnectOAuthService
{
    /// <summary>Raised whenever the connected account or its credentials change.</summary>
    event EventHandler? AuthorizationChanged;

    /// <summary>True while an OAuth-connected account is held.</summary>
    bool IsAuthorized { get; }

    string? ConnectedAccountId { get; }

    /// <summary>The OAuth access token, or the manual secret key.</summary>
    string? AccessToken { get; }

    StripeConnectErrorCode LastErrorCode { get; }

    /// <summary>The raw message of the last failure, for the operator.</summary>
    string? LastErrorMessage { get; }

    /// <summary>Runs the OAuth flow in the browser; true when an account was connected.</summary>
    Task<bool> AuthorizeAsync();

    /// <summary>Picks up the OAuth account stored in the event's settings.</summary>
    Task TryLoadStoredTokenAsync();

    /// <summary>Disconnects the OAuth account on the server and forgets its stored tokens.</summary>
    Task RevokeAsync();

    void SetManualCredentials(string secretKey, string accountId);

    /// <summary>Forgets the credentials held in memory; stored settings are left alone.</summary>
    void ClearCredentials();
}
