/*
 * Reports a capture result sync outcome in the shared ApiResponse shape, returning the capture
 * with a capture result code; SuccessResponse builds the OK case.
 */
using System;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.CaptureLibrary.Core.Models.Api;

public class CaptureResultSyncResponse : ApiResponse 
{
    public CaptureResultSyncResponse()
    {
        
    }

    /// <summary>
    /// Sets Success, ResultCode and Message only, leaving status code and start time unset; Message
    /// always comes from the code's display name.
    /// </summary>
    public CaptureResultSyncResponse(CaptureResultCode resultCode, bool success)
    {
        Success = success;
        ResultCode = resultCode;
        Message = resultCode.DisplayName();
    }

    public CaptureResultSyncResponse(CaptureResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        // A non-empty message from the base constructor wins; otherwise the code's display name
        // fills Message, as with SuccessResponse's empty string.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

    public CaptureResultDtoModel Capture { get; set; } = null!;
    public CaptureResultCode ResultCode { get; set; }
    
    public static CaptureResultSyncResponse SuccessResponse(
        CaptureResultDtoModel capture,
        DateTime dtStart)
    {
        return new CaptureResultSyncResponse(
            CaptureResultCode.Success,
            true,
            HttpStatusCode.OK,
            dtStart,
            "")
        {
            Capture = capture,
        };
    }
}
