/*
 * Base response for AI effect calls: it adds a result code to the shared API response and defaults
 * an empty message to that code's display name. The full constructor takes status and start time
 * from the caller. The short one starts from BadRequest and the current UTC time and switches to
 * OK only when success is true.
 */
using System.Net;
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class AiEffectResponse : ApiResponse
{
    public AiEffectResponse()
    {
    }

    public AiEffectResponse(bool success, AiEffectResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Example: (Success, true) yields status OK. Any code with the default false stays BadRequest.
    /// </summary>
    public AiEffectResponse(AiEffectResultCode resultCode, bool success = false)
        : base(success, HttpStatusCode.BadRequest, DateTime.UtcNow, "")
    {
        // Reassigned after the base call, which already received the same value.
        Success = success;
        ResultCode = resultCode;

        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
        if (success) StatusCode = HttpStatusCode.OK;
    }

    public AiEffectResultCode ResultCode { get; set; }
}
