namespace GalriVio.AuthLibrary.Core.Models.OAuth;

public class OAuthSubscriptionInfo
{
    public bool IsTrial { get; set; }

    /// <summary>
    /// Where the plan was bought; it decides which paywall or management page a client opens.
    /// </summary>
    public SubscriptionOrigin Origin { get; set; }

    /// <summary>
    /// Store name for store-bought plans, e.g. "apple" or "play".
    /// </summary>
    public string? Store { get; set; }
}
