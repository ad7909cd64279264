/*
 * Response that returns event-to-effect junction records, with the message falling back to the
 * result code's display name. Only SuccessResponse assigns Juncs. Failure responses built by the
 * constructors leave it null.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class GetEventAiEffectsResponse : AiEffectResponse
{
    public GetEventAiEffectsResponse()
    {
    }

    public GetEventAiEffectsResponse(AiEffectResultCode resultCode, bool success) : base(resultCode, success)
    {
        // Overwrites the message with the code's display name whatever the base set.
        Message = resultCode.DisplayName();
    }

    public GetEventAiEffectsResponse(AiEffectResultCode resultCode, bool success, System.Net.HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    public List<AiEffectEventJunctionDto> Juncs { get; set; } = null!;

    public static GetEventAiEffectsResponse SuccessResponse(List<AiEffectEventJunctionDto> dtos, DateTime dtStart)
    {
        return new GetEventAiEffectsResponse(AiEffectResultCode.Success, true, System.Net.HttpStatusCode.OK, dtStart)
        {
            Juncs = dtos
        };
    }
}
