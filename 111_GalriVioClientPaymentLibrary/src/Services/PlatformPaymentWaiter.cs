using GalriVio.Client.PaymentLibrary.Models;
using GalriVio.PaymentLibrary.Core.Enums;
using GalriVio.PaymentLibrary.Core.Interfaces;
using GalriVio.PaymentLibrary.Core.Models.Platform;

namespace GalriVio.Client.PaymentLibrary.Services;

/// <summary>
/// Waits for a GalriVio platform payment (QR checkout or reader) by asking the server for its
/// status until it ends.
/// </summary>
public static class PlatformPaymentWaiter
{
    /// <summary>Pause between two status questions.</summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Paid only when the server reports the payment Paid. Ends unpaid with "canceled" when the
    /// token is cancelled or the server cancelled the payment, "timeout" when the time runs out or
    /// the payment expired, and the failure reason when it failed. A failed status question
    /// (network, server) is asked again at the next poll.
    /// </summary>
    public static async Task<PaymentWaitResult> WaitAsync(IPlatformPaymentApiClient api, string paymentId,
        TimeSpan timeout, CancellationToken cancellationToken)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (true)
        {
            if (cancellationToken.IsCancellationRequested)
                return Unpaid("canceled");

            PlatformPaymentInfo? payment = null;
            try
            {
                var response = await api.GetPaymentStatusAsync(
                    new PaymentStatusRequest { PaymentId = paymentId }, cancellationToken);
                if (response.Success)
                    payment = response.Payments.FirstOrDefault(p => p.PaymentId == paymentId);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                return Unpaid("canceled");
            }
            catch (Exception)
            {
                // Asked again at the next poll.
            }

            if (payment is not null)
            {
                switch (payment.Status)
                {
                    case PlatformPaymentStatus.Paid:
                        return new PaymentWaitResult { Paid = true, Status = "paid" };
                    case PlatformPaymentStatus.Canceled:
                        return Unpaid("canceled");
                    case PlatformPaymentStatus.Expired:
                        return Unpaid("timeout");
                    case PlatformPaymentStatus.Failed:
                        return Unpaid(string.IsNullOrWhiteSpace(payment.FailureReason)
                            ? "Payment failed."
                            : payment.FailureReason);
                    case PlatformPaymentStatus.AwaitingPayment:
                    case PlatformPaymentStatus.Processing:
                        break;
                    default:
                        // Refunded or disputed: the payment is not standing.
                        return Unpaid(payment.Status.ToString());
                }
            }

            var left = timeout - clock.Elapsed;
            if (left <= TimeSpan.Zero)
                return Unpaid("timeout");

            try
            {
                // The last pause is rounded up to a whole millisecond, so it reaches the end
                // instead of asking again at once.
                await Task.Delay(left < PollInterval
                    ? TimeSpan.FromMilliseconds(Math.Ceiling(left.TotalMilliseconds))
                    : PollInterval, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return Unpaid("canceled");
            }
        }
    }

    private static PaymentWaitResult Unpaid(string status) => new() { Paid = false, Status = status };
}
