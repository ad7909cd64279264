/*
 * Names the connected account to deauthorize by its StripeUserId.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Stripe;

public class StripeDeauthorizeRequest
{
    public string StripeUserId { get; set; } = string.Empty;
}
