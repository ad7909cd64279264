/*
 * Status result listing PlatformPaymentInfo entries, so one lookup can return several payments.
 * The list starts empty rather than null.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentStatusResponse : PaymentResponseBase
{
    public List<PlatformPaymentInfo> Payments { get; set; } = new List<PlatformPaymentInfo>();

    public PaymentStatusResponse()
    {
    }

    public PaymentStatusResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
