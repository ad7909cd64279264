/*
 * Extends ApiResponse with a sync result code. Success is derived from that code, and an empty
 * message is filled from it.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.SyncLibrary.Core.Enums;

namespace GalriVio.SyncLibrary.Core.Models.Api;

public class SyncResponse : ApiResponse
{
    public SyncResponse()
    {
    }

    public SyncResponse(SyncResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode == SyncResultCode.Success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // Message is replaced from the result code only when it is still null or empty after the
        // base constructor runs, for example when the message argument is left at its default "".
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

    public SyncResultCode ResultCode { get; set; } = SyncResultCode.Success;

    // The specific condition behind a failed result code; unknown values fall back to ResultCode.
    public string? ReasonCode { get; set; }
}
