namespace GalriVio.AuthLibrary.Core.Models.OAuth;

/// <summary>
/// One feature granted for the span StartsAtUtc..EndsAtUtc.
/// </summary>
public class OAuthFeatureAddOnGrant
{
    public string FeatureKey { get; set; }

    public DateTime StartsAtUtc { get; set; }

    public DateTime EndsAtUtc { get; set; }
}
