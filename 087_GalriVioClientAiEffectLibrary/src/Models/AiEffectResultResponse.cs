/*
 * Response that can carry a stored generation result on top of the base AI effect response. Both
 * constructors derive Message from the result code's display name. The short form always does
 * this. The full form does it only when Message is still empty after the base constructor has run.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using System.Net;

namespace GalriVio.Client.AiEffectLibrary.Models;

public class AiEffectResultResponse : AiEffectResponse
{
    public AiEffectGenerateResultLocalEntity? AiEffectResult { get; set; }

    public AiEffectResultResponse() { }

    public AiEffectResultResponse(AiEffectResultCode resultCode, bool success) : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    /// <summary>
    /// The base receives success before resultCode, which is the reverse of this constructor's
    /// parameter order.
    /// </summary>
    public AiEffectResultResponse(AiEffectResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, resultCode, statusCode, dtStart, message)
    {
        // A non-empty message passed by the caller is kept, and an empty one falls back to the
        // code's display name.
        if (string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Shorthand for a stored successful generation: Success, HTTP 200, carrying the
    /// result entity.
    /// </summary>
    public static AiEffectResultResponse SuccessResponse(AiEffectGenerateResultLocalEntity result, DateTime dtStart) =>
        new(AiEffectResultCode.Success, true, HttpStatusCode.OK, dtStart)
        {
            AiEffectResult = result
        };
}
