/*
 * Carries the authorization Code to exchange for tokens.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Stripe;

public class StripeExchangeTokenRequest
{
    public string Code { get; set; } = string.Empty;
}
