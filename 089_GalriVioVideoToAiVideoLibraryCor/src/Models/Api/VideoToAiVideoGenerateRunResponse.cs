/*
 * Generate-run response that adds the generated result to the shared response type.
 * SuccessResponse is the one path that sets the Success code, OK status and GenerateResult
 * together.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using System.Net;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class VideoToAiVideoGenerateRunResponse : VideoToAiVideoResponse
{
    public VideoToAiVideoGenerateResultDto? GenerateResult { get; set; }

    public VideoToAiVideoGenerateRunResponse() : base() { }

    /// <summary>
    /// The message is always set to the code's display name here.
    /// </summary>
    public VideoToAiVideoGenerateRunResponse(VideoToAiVideoResultCode resultCode, bool success)
        : base(resultCode, success)
    {
        Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Takes the code before the flag, the reverse of the base order; a non-empty message is kept,
    /// and an empty one becomes the display name.
    /// </summary>
    public VideoToAiVideoGenerateRunResponse(VideoToAiVideoResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

    public static VideoToAiVideoGenerateRunResponse SuccessResponse(VideoToAiVideoGenerateResultDto generateResult, DateTime dtStart)
    {
        // GenerateResult is assigned by the initializer after the constructor has run.
        return new VideoToAiVideoGenerateRunResponse(VideoToAiVideoResultCode.Success, true, HttpStatusCode.OK, dtStart)
        {
            GenerateResult = generateResult
        };
    }
}
