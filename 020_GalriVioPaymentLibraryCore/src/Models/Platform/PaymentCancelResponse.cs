/*
 * Result of a cancel call, carrying the PaymentId and its resulting PlatformPaymentStatus. The
 * code-based constructor hands success and timing to PaymentResponseBase.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentCancelResponse : PaymentResponseBase
{
    public string? PaymentId { get; set; }
    public PlatformPaymentStatus Status { get; set; }

    public PaymentCancelResponse()
    {
    }

    public PaymentCancelResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
