/*
 * Identifies the account to test by its ConnectedAccountId.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Stripe;

public class StripeTestConnectionRequest
{
    public string ConnectedAccountId { get; set; } = string.Empty;
}
