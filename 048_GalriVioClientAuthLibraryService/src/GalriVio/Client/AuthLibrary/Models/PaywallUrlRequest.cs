namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// Asks for a signed paywall page; TargetPlan pre-selects a plan.
    /// </summary>
    public class PaywallUrlRequest
    {
        public string? TargetPlan { get; set; }
    }
}
