/*
 * Shared base that adds a PaymentResultCode to ApiResponse.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public abstract class PaymentResponseBase : ApiResponse
{
    public PaymentResultCode ResultCode { get; set; }

    /// <summary>
    /// Leaves ResultCode at its zero value, which is Success.
    /// </summary>
    protected PaymentResponseBase()
    {
    }

    /// <summary>
    /// Success passes true to ApiResponse; every other code, for example ReaderOffline, passes
    /// false.
    /// </summary>
    protected PaymentResponseBase(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode == PaymentResultCode.Success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }
}
