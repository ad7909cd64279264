/*
 * Response for an AI effect generate run, adding the generate result to the base's result code,
 * status and message. Each constructor falls back to the result code's display name when no
 * message is given. SuccessResponse builds a successful OK instance with the result attached.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class AiEffectGenerateRunResponse : AiEffectResponse
{
    /// <summary>
    /// Stays null unless set, as SuccessResponse does; instances built only through the
    /// constructors leave it null.
    /// </summary>
    public AiEffectGenerateResultDto? GenerateResult { get; set; }

    public AiEffectGenerateRunResponse()
    {
    }

    public AiEffectGenerateRunResponse(AiEffectResultCode resultCode, bool success)
        : base(resultCode, success)
    {
        // Sets the message to the code's display name whatever the base left there.
        Message = resultCode.DisplayName();
    }

    public AiEffectGenerateRunResponse(AiEffectResultCode resultCode, bool success, System.Net.HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        // Keeps a message the caller supplied and fills only an empty one.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

    public static AiEffectGenerateRunResponse SuccessResponse(AiEffectGenerateResultDto generateResult, DateTime dtStart)
    {
        return new AiEffectGenerateRunResponse(AiEffectResultCode.Success, true,
            System.Net.HttpStatusCode.OK, dtStart)
        {
            GenerateResult = generateResult
        };
    }
 
}
