/*
 * Result of registering a reader. Reader is nullable, so a result such as InvalidRegistrationCode
 * can come back without reader details.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentReaderRegisterResponse : PaymentResponseBase
{
    public PaymentReaderInfo? Reader { get; set; }

    public PaymentReaderRegisterResponse()
    {
    }

    public PaymentReaderRegisterResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
