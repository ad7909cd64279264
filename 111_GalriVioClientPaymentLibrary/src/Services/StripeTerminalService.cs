using GalriVio.Client.PaymentLibrary.Enums;
using GalriVio.Client.PaymentLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Models;

namespace GalriVio.Client.PaymentLibrary.Services;

/// <summary>
/// Stand-in for Stripe Terminal: Stripe is not reached, so the account has no card reader and no
/// card payment is ever completed, unless a test has set other answers through
/// <see cref="StripeStandInTesting"/>.
/// </summary>
public class StripeTerminalService : IStripeTerminalService
{
    public Task<TerminalReaderListResult> ListReadersAsync(string accessToken, string accountId)
        => Task.FromResult(new TerminalReaderListResult
        {
            Success = true,
            Readers = StripeStandInTesting.Readers.Select(Copy).ToList(),
        });

    /// <summary>A blank id is InvalidReaderId; an id that is not one of the readers is NotFound.</summary>
    public Task<TerminalReaderResult> GetReaderAsync(string readerId, string accessToken, string accountId)
    {
        if (string.IsNullOrWhiteSpace(readerId))
            return Task.FromResult(new TerminalReaderResult { ErrorCode = TerminalReaderErrorCode.InvalidReaderId });

        var reader = FindReader(readerId);
        return Task.FromResult(reader is null
            ? new TerminalReaderResult { ReaderId = readerId, ErrorCode = TerminalReaderErrorCode.NotFound }
            : Copy(reader));
    }

    /// <summary>
    /// The intent is only written down here, nothing is charged; it is settled on the reader.
    /// </summary>
    public Task<Stripe.PaymentIntent> CreateCardPresentPaymentIntentAsync(long amount, string currency, string description,
        string accessToken, string accountId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new Stripe.PaymentIntent
        {
            Id = "pi_" + Guid.NewGuid().ToString("N"),
            Amount = amount,
            Currency = currency,
            Description = description,
            Status = "requires_payment_method",
            PaymentMethodTypes = ["card_present"],
        });
    }

    /// <summary>Throws when the reader is not one of the account's readers.</summary>
    public Task ProcessPaymentOnReaderAsync(string readerId, string paymentIntentId, string accessToken, string accountId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (FindReader(readerId) is null)
            throw new InvalidOperationException("Card reader not found");
        return Task.CompletedTask;
    }

    public Task<PaymentWaitResult> WaitForReaderPaymentAsync(string readerId, string paymentIntentId, TimeSpan timeout,
        string accessToken, string accountId, CancellationToken cancellationToken = default)
        => StandInWait.UntilPaidAsync(timeout < TimeSpan.Zero ? TimeSpan.Zero : timeout, cancellationToken);

    /// <summary>No reader is doing anything, so there is nothing to end.</summary>
    public Task CancelReaderActionAsync(string readerId, string accessToken, string accountId)
        => Task.CompletedTask;

    private static TerminalReaderResult? FindReader(string readerId)
        => StripeStandInTesting.Readers.FirstOrDefault(r => r.ReaderId == readerId);

    private static TerminalReaderResult Copy(TerminalReaderResult r) => new()
    {
        Success = true,
        ReaderId = r.ReaderId,
        Label = r.Label,
        Status = r.Status,
        DeviceType = r.DeviceType,
    };
}
