namespace GalriVio.Client.PaymentLibrary.Models;

/// <summary>
/// How waiting for a payment ended. Status is "canceled" when the wait was cancelled, "timeout"
/// when its time ran out, otherwise a text that can be shown to the operator.
/// </summary>
public sealed class PaymentWaitResult
{
    public bool Paid { get; init; }
    public string? Status { get; init; }
}
