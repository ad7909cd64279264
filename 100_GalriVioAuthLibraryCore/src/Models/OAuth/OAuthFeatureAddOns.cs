namespace GalriVio.AuthLibrary.Core.Models.OAuth;

/// <summary>
/// Timed feature add-on grants, with the server time they were read at.
/// </summary>
public class OAuthFeatureAddOns
{
    public List<OAuthFeatureAddOnGrant>? Grants { get; set; }

    public DateTime ServerNowUtc { get; set; }

    /// <summary>
    /// When the client should ask the server again; null when no recheck is due.
    /// </summary>
    public DateTime? RecheckAtUtc { get; set; }
}
