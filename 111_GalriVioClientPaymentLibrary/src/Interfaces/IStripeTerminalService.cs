using GalriVio.Client.PaymentLibrary.Models;

namespace GalriVio.Client.PaymentLibrary.Interfaces;

/// <summary>
/// Card payments on a Stripe Terminal reader of the connected account.
/// </summary>
public interface IStripeTerminalService
{
    Task<TerminalReaderListResult> ListReadersAsync(string accessToken, string accountId);

    Task<TerminalReaderResult> GetReaderAsync(string readerId, string accessToken, string accountId);

    /// <summary>Creates a card-present payment intent for the amount (in minor units).</summary>
    Task<Stripe.PaymentIntent> CreateCardPresentPaymentIntentAsync(long amount, string currency, string description,
        string accessToken, string accountId, CancellationToken cancellationToken = default);

    /// <summary>Hands the payment intent to the reader, which then asks for the card.</summary>
    Task ProcessPaymentOnReaderAsync(string readerId, string paymentIntentId, string accessToken, string accountId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Waits until the reader's payment succeeds, fails (Status: the reason), the time runs out
    /// ("timeout") or the token is cancelled ("canceled").
    /// </summary>
    Task<PaymentWaitResult> WaitForReaderPaymentAsync(string readerId, string paymentIntentId, TimeSpan timeout,
        string accessToken, string accountId, CancellationToken cancellationToken = default);

    /// <summary>Ends whatever the reader is doing, so it is free for the next payment.</summary>
    Task CancelReaderActionAsync(string readerId, string accessToken, string accountId);
}
