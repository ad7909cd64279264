namespace GalriVio.PaymentLibrary.Core.Enums;

/// <summary>
/// Lifecycle status of a platform payment.
/// </summary>
public enum PlatformPaymentStatus
{
    /// <summary>
    /// AwaitingPayment is value 0, so it is the default for every unset Status field.
    /// </summary>
    AwaitingPayment,
    Processing,
    Paid,
    Expired,
    Canceled,
    Failed,
    Refunded,
    PartiallyRefunded,
    Disputed
}
