using GalriVio.Client.EmailServiceLibrary.Interfaces;

namespace GalriVio.Client.EmailServiceLibrary.Services;

/// <summary>
/// Stands in for Outlook sign-in through Microsoft OAuth, an outside service that the program cannot
/// reach here (the tree holds no OAuth client registration for it). It reaches nothing and never
/// authorizes: the access token is null, so EmailService reports OAuthAccessTokenMissing for Outlook.
/// </summary>
public class OutlookOAuthService : IOutlookOAuthService
{
    public bool IsAuthorized => false;

    public string ConnectedEmail => string.Empty;

    // Never raised: the authorization state never changes.
    public event EventHandler? AuthorizationChanged;

    public Task<bool> AuthorizeAsync() => Task.FromResult(false);

    public Task RevokeAsync() => Task.CompletedTask;

    public Task<string> GetAccessTokenAsync() => Task.FromResult<string>(null!);

    public Task TryLoadStoredTokenAsync() => Task.CompletedTask;
}
