using GalriVio.Client.PaymentLibrary.Models;

namespace GalriVio.Client.PaymentLibrary.Interfaces;

/// <summary>
/// QR payments through Stripe Checkout on the tenant's own Stripe account: a manual secret key
/// (accountId null) or a Stripe Connect access token with the connected account id.
/// </summary>
public interface IPaymentService
{
    /// <summary>
    /// Opens a checkout for the amount (in minor units); its Url is shown to the guest as a QR
    /// code. Throws when no checkout can be opened.
    /// </summary>
    Stripe.Checkout.Session CreatePaymentSession(long amount, string productName, string? accessToken, string? accountId, string currency);

    /// <summary>
    /// Waits until the checkout is paid, the time runs out ("timeout") or the token is
    /// cancelled ("canceled").
    /// </summary>
    Task<PaymentWaitResult> Payment(Stripe.Checkout.Session session, CancellationToken cancellationToken,
        string? accessToken, string? accountId, int timeoutSeconds);
}
