/*
 * Result of the token exchange. Every field is a nullable string, including LiveMode, which is not
 * parsed as a Bool here.
 */
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.PaymentLibrary.Core.Models.Stripe;

public class StripeExchangeTokenResponse : ApiResponse
{
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public string? StripeUserId { get; set; }
    public string? PublishableKey { get; set; }
    public string? Scope { get; set; }
    public string? LiveMode { get; set; }
}
