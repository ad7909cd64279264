/*
 * Response for fetching an AI effect generation result, carrying an AiEffectGenerateResultDto on
 * top of AiEffectResponse. The constructors default Message to the result code's display name.
 */
using System.Net;
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class AiEffectGenerateGetResultResponse : AiEffectResponse
{
    public AiEffectGenerateGetResultResponse()
    {
    }

    public AiEffectGenerateGetResultResponse(AiEffectResultCode resultCode, bool success)
        : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    /// <summary>
    /// message may be null and is passed on with the null-forgiving operator. The check below then
    /// replaces a null or empty Message with the display name.
    /// </summary>
    public AiEffectGenerateGetResultResponse(AiEffectResultCode resultCode, bool success,
        HttpStatusCode statusCode, DateTime dtStart, string? message = "") : base(success,
        resultCode, statusCode, dtStart, message!)
    {
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

    public AiEffectGenerateResultDto? AiEffectResult { get; set; }

    /// <summary>
    /// Uses AiEffectResultCode.Success with HTTP 200 and an empty message, so Message becomes the
    /// Success display name.
    /// </summary>
    public static AiEffectGenerateGetResultResponse SuccessResponse(AiEffectGenerateResultDto result, DateTime dtStart)
    {
        return new AiEffectGenerateGetResultResponse(AiEffectResultCode.Success, true, HttpStatusCode.OK, dtStart,
            "")
        {
            AiEffectResult = result
        };
    }
}
