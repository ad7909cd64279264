/*
 * Response for connecting an AI effect to an event, adding the resulting junction to
 * AiEffectResponse. When no message is given, the constructors fill Message from the result code's
 * display name.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using System.Net;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class AiEffectConnectEventResponse : AiEffectResponse
{
    public AiEffectConnectEventResponse()
    {
    }

    /// <summary>
    /// This short form always overwrites Message with the display name.
    /// </summary>
    public AiEffectConnectEventResponse(AiEffectResultCode resultCode, bool success)
        : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Here the base takes success before resultCode. A non-empty message is kept; otherwise the
    /// display name is used.
    /// </summary>
    public AiEffectConnectEventResponse(AiEffectResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
    }

    public AiEffectEventJunctionDto? Junc { get; set; }

    public static AiEffectConnectEventResponse SuccessResponse(AiEffectEventJunctionDto junc, DateTime dtStart)
    {
        return new AiEffectConnectEventResponse(AiEffectResultCode.Success, true, HttpStatusCode.OK, dtStart, "")
        {
            Junc = junc
        };
    }
}
