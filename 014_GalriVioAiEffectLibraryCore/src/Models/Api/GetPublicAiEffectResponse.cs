/*
 * Response that returns public effects and, optionally, app ids listed as not allowed. It has two
 * SuccessResponse overloads, both producing OK instances. Only the second sets
 * NotAllowedForAppIds; the first leaves it null. Messages fall back to the result code's display
 * name as in the other responses.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class GetPublicAiEffectResponse : AiEffectResponse
{
    public GetPublicAiEffectResponse()
    {
    }

    public GetPublicAiEffectResponse(AiEffectResultCode resultCode, bool success) : base(resultCode, success)
    {
        // Overwrites the message with the code's display name whatever the base assigned.
        Message = resultCode.DisplayName();
    }

    public GetPublicAiEffectResponse(AiEffectResultCode resultCode, bool success, System.Net.HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Null unless a SuccessResponse overload sets it.
    /// </summary>
    public List<AiEffectDtoModel> Effects { get; set; } = null!;
    /// <summary>
    /// Null when built by the two-argument SuccessResponse, so callers must handle a missing list.
    /// </summary>
    public List<string>? NotAllowedForAppIds { get; set; } = null;

    public static GetPublicAiEffectResponse SuccessResponse(List<AiEffectDtoModel> effects, DateTime dtStart)
    {
        return new GetPublicAiEffectResponse(AiEffectResultCode.Success, true, System.Net.HttpStatusCode.OK, dtStart)
        {
            Effects = effects
        };
    }

    public static GetPublicAiEffectResponse SuccessResponse(List<AiEffectDtoModel> effects, List<string> notAllowedForAppIds, DateTime dtStart)
    {
        return new GetPublicAiEffectResponse(AiEffectResultCode.Success, true, System.Net.HttpStatusCode.OK, dtStart)
        {
            Effects = effects,
            NotAllowedForAppIds = notAllowedForAppIds
        };
    }
}
