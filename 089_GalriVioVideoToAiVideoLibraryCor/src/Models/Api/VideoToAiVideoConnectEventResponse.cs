/*
 * Reply to connecting an event with an AI video, returning the junction DTO on the shared base
 * response; SuccessResponse wraps it with Success and 200 OK.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class VideoToAiVideoConnectEventResponse : VideoToAiVideoResponse
{
    public VideoToAiVideoConnectEventResponse()
    {
    }

    public VideoToAiVideoConnectEventResponse(VideoToAiVideoResultCode resultCode, bool success) : base(resultCode, success)
    {
        // Unlike the detailed constructor, this one always uses the code's display name and
        // overwrites any message the base holds.
        Message = resultCode.DisplayName();
    }

    public VideoToAiVideoConnectEventResponse(VideoToAiVideoResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Null unless assigned.
    /// </summary>
    public VideoToAiVideoEventJunctionDto? Junc { get; set; }

    public static VideoToAiVideoConnectEventResponse SuccessResponse(VideoToAiVideoEventJunctionDto junc, DateTime dtStart)
    {
        // An empty message string leads to the display-name fallback.
        return new VideoToAiVideoConnectEventResponse(VideoToAiVideoResultCode.Success, true, HttpStatusCode.OK, dtStart, "") { Junc = junc };
    }
}
