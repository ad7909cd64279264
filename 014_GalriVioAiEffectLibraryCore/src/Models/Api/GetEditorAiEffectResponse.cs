/*
 * Response that returns the editor's effect list, with the message defaulting to the result code's
 * display name. SuccessResponse is the only member that fills Effects. Other instances keep it
 * null despite the non-nullable declaration.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class GetEditorAiEffectResponse : AiEffectResponse
{
    public GetEditorAiEffectResponse()
    {
    }

    public GetEditorAiEffectResponse(AiEffectResultCode resultCode, bool success) : base(resultCode, success)
    {
        // Sets the message unconditionally, replacing whatever the base assigned.
        Message = resultCode.DisplayName();
    }

    public GetEditorAiEffectResponse(AiEffectResultCode resultCode, bool success, System.Net.HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    public List<AiEffectDtoModel> Effects { get; set; } = null!;

    public static GetEditorAiEffectResponse SuccessResponse(List<AiEffectDtoModel> effects, DateTime dtStart)
    {
        return new GetEditorAiEffectResponse(AiEffectResultCode.Success, true, System.Net.HttpStatusCode.OK, dtStart)
        {
            Effects = effects
        };
    }
}
