/*
 * Returns the PaymentId and a Presented flag. The flag is kept apart from ResultCode, so both must
 * be checked to know the card was presented.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentTerminalTestPresentResponse : PaymentResponseBase
{
    public string? PaymentId { get; set; }
    public bool Presented { get; set; }

    public PaymentTerminalTestPresentResponse()
    {
    }

    public PaymentTerminalTestPresentResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
