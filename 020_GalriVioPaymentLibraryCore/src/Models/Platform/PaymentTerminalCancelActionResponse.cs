/*
 * Returns the ReaderId and a Canceled flag. Canceled is separate from ResultCode, so a call can
 * succeed while Canceled stays false.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentTerminalCancelActionResponse : PaymentResponseBase
{
    public string? ReaderId { get; set; }
    public bool Canceled { get; set; }

    public PaymentTerminalCancelActionResponse()
    {
    }

    public PaymentTerminalCancelActionResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
