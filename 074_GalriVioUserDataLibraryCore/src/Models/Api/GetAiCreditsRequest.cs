namespace GalriVio.UserDataLibrary.Core.Models.Api;

/// <summary>
/// Auth identifies the account (owner or validated operator's owner);
/// <see cref="UserId"/> optionally narrows to one operator's usage.
/// </summary>
public class GetAiCreditsRequest
{
    /// <summary>
    /// Null or omitted means usage for the whole authenticated account.
    /// </summary>
    public string? UserId { get; set; }
}
