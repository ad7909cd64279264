/*
 * Deauthorize result carrying a nullable StripeUserId.
 */
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.PaymentLibrary.Core.Models.Stripe;

public class StripeDeauthorizeResponse : ApiResponse
{
    public string? StripeUserId { get; set; }
}
