namespace GalriVio.AuthLibrary.Core.Models.OAuth;

/// <summary>
/// A temporary extra seat, with the server time it was read at.
/// </summary>
public class OAuthTemporaryCapacity
{
    public DateTime EndsAtUtc { get; set; }

    public DateTime ServerNowUtc { get; set; }
}
