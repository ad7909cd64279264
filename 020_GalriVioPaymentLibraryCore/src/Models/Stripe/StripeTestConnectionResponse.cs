/*
 * Connection-test result with a nullable SessionId and Url.
 */
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.PaymentLibrary.Core.Models.Stripe;

public class StripeTestConnectionResponse : ApiResponse
{
    public string? SessionId { get; set; }
    public string? Url { get; set; }
}
