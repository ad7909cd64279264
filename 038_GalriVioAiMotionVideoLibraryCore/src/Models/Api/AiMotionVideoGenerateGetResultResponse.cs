/*
 * Response to a result request, carrying the generation result DTO. It follows the same pattern as
 * the other responses: the short constructor always sets Message from the result code's display
 * name, and the long one does so only when Message is still empty. SuccessResponse gives an OK
 * success with the result attached.
 */
using System.Net;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api;

public class AiMotionVideoGenerateGetResultResponse : AiMotionVideoResponse
{
    public AiMotionVideoGenerateGetResultResponse()
    {
    }

    public AiMotionVideoGenerateGetResultResponse(AiMotionVideoResultCode resultCode, bool success) : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    public AiMotionVideoGenerateGetResultResponse(AiMotionVideoResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, resultCode, statusCode, dtStart, message)
    {
        // Checked after base construction, so a passed-in message wins over the display-name
        // fallback.
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

    public AiMotionVideoGenerateResultDto? AiMotionVideoResult { get; set; }

    /// <summary>
    /// Returns a Success response with HTTP 200, passing dtStart through to the base.
    /// </summary>
    public static AiMotionVideoGenerateGetResultResponse SuccessResponse(AiMotionVideoGenerateResultDto result, DateTime dtStart)
    {
        return new(AiMotionVideoResultCode.Success, true, HttpStatusCode.OK, dtStart)
        {
            AiMotionVideoResult = result
        };
    }
}
