/*
 * Result of the authorize-URL call; Url is nullable.
 */
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.PaymentLibrary.Core.Models.Stripe;

public class StripeAuthorizeUrlResponse : ApiResponse
{
    public string? Url { get; set; }
}
