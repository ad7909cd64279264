using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// A signed paywall or subscription-management page for the signed-in user.
    /// </summary>
    public class PaywallUrlResponse : ApiResponse
    {
        public string? PaywallUrl { get; set; }
    }
}
