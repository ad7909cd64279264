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
    NotAuthenticated = 8
}
