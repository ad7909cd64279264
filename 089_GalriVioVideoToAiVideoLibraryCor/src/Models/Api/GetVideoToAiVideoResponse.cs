/*
 * Reply for one AI video: the shared base response plus a single DTO in AiVideo, which
 * SuccessResponse sets together with the Success code and 200 OK.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class GetVideoToAiVideoResponse : VideoToAiVideoResponse
{
    public GetVideoToAiVideoResponse()
    {
    }

    public GetVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success) : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    /// <summary>
    /// The base call takes success before resultCode, the reverse of this constructor's parameter
    /// order.
    /// </summary>
    public GetVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
    }

    public VideoToAiVideoDtoModel? AiVideo { get; set; }

    public static GetVideoToAiVideoResponse SuccessResponse(VideoToAiVideoDtoModel dto, DateTime dtStart)
    {
        // dtStart passes through to the base unchanged.
        return new GetVideoToAiVideoResponse(VideoToAiVideoResultCode.Success, true, HttpStatusCode.OK, dtStart, "") { AiVideo = dto };
    }
}
