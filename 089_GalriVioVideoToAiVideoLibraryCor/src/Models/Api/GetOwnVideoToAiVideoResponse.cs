/*
 * Reply holding a list of AI video DTOs on the shared base response; SuccessResponse wraps a list
 * with the Success code and 200 OK.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class GetOwnVideoToAiVideoResponse : VideoToAiVideoResponse
{
    public GetOwnVideoToAiVideoResponse()
    {
    }

    public GetOwnVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success) : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    public GetOwnVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, resultCode, statusCode, dtStart, message)
    {
        // The message argument takes precedence; the result code's display name fills Message only
        // when it is still null or empty.
        if (string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Null unless set, as SuccessResponse does.
    /// </summary>
    public List<VideoToAiVideoDtoModel>? AiVideos { get; set; }

    public static GetOwnVideoToAiVideoResponse SuccessResponse(List<VideoToAiVideoDtoModel> dto, DateTime dtStart)
    {
        return new GetOwnVideoToAiVideoResponse(VideoToAiVideoResultCode.Success, true, HttpStatusCode.OK, dtStart, "") { AiVideos = dto };
    }
}
