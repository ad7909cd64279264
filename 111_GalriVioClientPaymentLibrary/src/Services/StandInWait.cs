using GalriVio.Client.PaymentLibrary.Models;

namespace GalriVio.Client.PaymentLibrary.Services;

/// <summary>
/// The wait of the Stripe stand-ins: a payment nobody can make ends unpaid when its time runs out
/// or the wait is cancelled; paid only when a test has let payments complete.
/// </summary>
internal static class StandInWait
{
    internal static async Task<PaymentWaitResult> UntilPaidAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (StripeStandInTesting.PaymentsComplete)
            return new PaymentWaitResult { Paid = true, Status = "succeeded" };

        try
        {
            await Task.Delay(timeout, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return new PaymentWaitResult { Paid = false, Status = "canceled" };
        }
        return new PaymentWaitResult { Paid = false, Status = "timeout" };
    }
}
