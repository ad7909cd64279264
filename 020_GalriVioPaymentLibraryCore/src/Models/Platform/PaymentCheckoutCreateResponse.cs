/*
 * Checkout result with the new payment's id, status, QrUrl, UTC expiry, total and currency. Every
 * field except Status and AmountMinor is nullable.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentCheckoutCreateResponse : PaymentResponseBase
{
    public string? PaymentId { get; set; }
    public PlatformPaymentStatus Status { get; set; }
    public string? QrUrl { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }
    /// <summary>
    /// The total is held as a long integer rather than a decimal.
    /// </summary>
    public long AmountMinor { get; set; }
    public string? Currency { get; set; }

    public PaymentCheckoutCreateResponse()
    {
    }

    public PaymentCheckoutCreateResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
