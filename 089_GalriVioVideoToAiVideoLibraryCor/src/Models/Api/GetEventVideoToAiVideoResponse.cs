/*
 * Reply carrying a list of event–AI video junction DTOs on top of the shared base response;
 * SuccessResponse fills it with a 200 OK success.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class GetEventVideoToAiVideoResponse : VideoToAiVideoResponse
{
    public GetEventVideoToAiVideoResponse()
    {
    }

    public GetEventVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success) : base(resultCode, success)
    {
        // The short constructor always overwrites Message with the code's display name, whatever
        // the base set.
        Message = resultCode.DisplayName();
    }

    public GetEventVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
    }

    public List<VideoToAiVideoEventJunctionDto>? Junc { get; set; }

    public static GetEventVideoToAiVideoResponse SuccessResponse(List<VideoToAiVideoEventJunctionDto> dtos, DateTime dtStart)
    {
        // The given list instance is stored as is, not copied.
        return new GetEventVideoToAiVideoResponse(VideoToAiVideoResultCode.Success, true, HttpStatusCode.OK, dtStart, "") { Junc = dtos };
    }
}
