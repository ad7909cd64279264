namespace GalriVio.Client.ApiClientLibrary.Models;

/// <summary>
/// Categorizes why an API call, upload or download did not succeed.
/// </summary>
public enum FailureKind
{
    /// <summary>
    /// Zero, so an unset or default value reads as Unknown, never as success.
    /// </summary>
    Unknown = 0,
    None = 1,
    NoNetwork = 2,
    Timeout = 3,
    Cancelled = 4,
    Transport = 5,
    ServerError = 6,
    ServerRejected = 7,
    NotAuthenticated = 8,
    /// <summary>
    /// An upload was refused before sending because no access token is present.
    /// </summary>
    AccessTokenRequired = 9,
    /// <summary>
    /// The server asked the client to slow down; retried.
    /// </summary>
    RateLimited = 10,
    /// <summary>
    /// The server answered that it is in maintenance; it was reached, and the call is retried.
    /// </summary>
    MaintenanceMode = 11
}
