/*
 * Terminal payment result with the payment id, status, total and currency. Unlike the checkout
 * response, it has no QrUrl or expiry time.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentTerminalProcessResponse : PaymentResponseBase
{
    public string? PaymentId { get; set; }
    public PlatformPaymentStatus Status { get; set; }
    /// <summary>
    /// A long integer total, 0 unless it is filled in.
    /// </summary>
    public long AmountMinor { get; set; }
    public string? Currency { get; set; }

    public PaymentTerminalProcessResponse()
    {
    }

    public PaymentTerminalProcessResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
