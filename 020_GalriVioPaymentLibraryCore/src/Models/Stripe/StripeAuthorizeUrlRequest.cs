/*
 * Carries the State value sent with the authorize-URL request.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Stripe;

public class StripeAuthorizeUrlRequest
{
    public string State { get; set; } = string.Empty;
}
