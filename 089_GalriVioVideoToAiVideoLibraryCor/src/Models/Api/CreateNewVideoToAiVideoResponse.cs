/*
 * Reply to a create call, adding the created AI video DTO to the shared base response;
 * SuccessResponse builds the success case in one call.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class CreateNewVideoToAiVideoResponse : VideoToAiVideoResponse
{
    public CreateNewVideoToAiVideoResponse()
    {
    }

    public CreateNewVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success) : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    public CreateNewVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, resultCode, statusCode, dtStart, message)
    {
        // Only a null or empty Message is replaced, so a non-empty message argument is kept.
        if (string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
    }

    public VideoToAiVideoDtoModel? VideoToAiVideo { get; set; }

    public static CreateNewVideoToAiVideoResponse SuccessResponse(VideoToAiVideoDtoModel videoToAiVideo, DateTime dtStart)
    {
        // Passing "" makes Message fall back to the Success code's display name; the status is 200
        // OK.
        return new CreateNewVideoToAiVideoResponse(VideoToAiVideoResultCode.Success, true, HttpStatusCode.OK, dtStart, "") { VideoToAiVideo = videoToAiVideo };
    }
}
