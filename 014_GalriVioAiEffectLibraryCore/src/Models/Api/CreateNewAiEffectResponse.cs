/*
 * Response that returns the newly created effect, with the same message fallback as the other AI
 * effect responses. Only SuccessResponse fills Effect. The other constructors leave it null
 * despite its non-nullable type.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class CreateNewAiEffectResponse : AiEffectResponse
{
    public CreateNewAiEffectResponse()
    {
    }

    public CreateNewAiEffectResponse(AiEffectResultCode resultCode, bool success) : base(resultCode, success)
    {
        // Replaces the message with the code's display name regardless of its current value.
        Message = resultCode.DisplayName();
    }

    public CreateNewAiEffectResponse(AiEffectResultCode resultCode, bool success, System.Net.HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        // Keeps a supplied message and fills only an empty one.
        if (string.IsNullOrEmpty(Message)) Message = resultCode.DisplayName();
    }

    public AiEffectDtoModel Effect { get; set; } = null!;

    public static CreateNewAiEffectResponse SuccessResponse(AiEffectDtoModel effect, DateTime dtStart)
    {
        return new CreateNewAiEffectResponse(AiEffectResultCode.Success, true, System.Net.HttpStatusCode.OK, dtStart)
        {
            Effect = effect
        };
    }
}
