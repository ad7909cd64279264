using GalriVio.Client.PaymentLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Models;

namespace GalriVio.Client.PaymentLibrary.Services;

/// <summary>
/// Stand-in for Stripe Checkout: Stripe is not reached, so no checkout link can be opened and no
/// payment is ever completed, unless a test has set other answers through
/// <see cref="StripeStandInTesting"/>.
/// </summary>
public class PaymentService : IPaymentService
{
    /// <summary>
    /// Throws, as no checkout link can be had without Stripe; the payment screen shows the
    /// message.
    /// </summary>
    public Stripe.Checkout.Session CreatePaymentSession(long amount, string productName, string? accessToken, string? accountId, string currency)
    {
        var url = StripeStandInTesting.CheckoutUrl;
        if (string.IsNullOrEmpty(url))
            throw new InvalidOperationException("Stripe checkout is not available");

        return new Stripe.Checkout.Session
        {
            Id = "cs_" + Guid.NewGuid().ToString("N"),
            Url = url,
            AmountTotal = amount,
            Currency = currency,
            Status = "open",
            PaymentStatus = "unpaid",
        };
    }

    /// <summary>
    /// Nobody can pay the checkout, so the wait ends unpaid when its time runs out ("timeout")
    /// or it is cancelled ("canceled").
    /// </summary>
    public Task<PaymentWaitResult> Payment(Stripe.Checkout.Session session, CancellationToken cancellationToken,
        string? accessToken, string? accountId, int timeoutSeconds)
        => StandInWait.UntilPaidAsync(TimeSpan.FromSeconds(Math.Max(0, timeoutSeconds)), cancellationToken);
}
