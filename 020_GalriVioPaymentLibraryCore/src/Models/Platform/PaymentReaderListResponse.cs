/*
 * Lists card readers as PaymentReaderInfo entries. Readers starts as an empty list rather than
 * null, so it can be iterated without a null check.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentReaderListResponse : PaymentResponseBase
{
    public List<PaymentReaderInfo> Readers { get; set; } = new List<PaymentReaderInfo>();

    public PaymentReaderListResponse()
    {
    }

    public PaymentReaderListResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
