namespace GalriVio.UserDataLibrary.Core.Models.Api.WhiteLabel;

/// <summary>
/// Callers must treat a response with no data as unchanged, not as cleared settings.
/// </summary>
public class GetWhiteLabelRequest
{
    /// <summary>
    /// Client UserData version; if it matches the server's, the response contains no data.
    /// </summary>
    public long CurrentServerVersion { get; set; }
}
