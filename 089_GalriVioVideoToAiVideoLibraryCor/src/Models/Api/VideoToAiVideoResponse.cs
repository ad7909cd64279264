/*
 * Response type that adds a result code to ApiResponse. When no message is supplied, the code's
 * display name fills it in.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using System.Net;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class VideoToAiVideoResponse : ApiResponse
{
    public VideoToAiVideoResponse() { }

    public VideoToAiVideoResponse(bool success, VideoToAiVideoResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
        if (string.IsNullOrEmpty(Message))
        {
            Message = resultCode.DisplayName();
        }
    }

/// <summary>
/// Defaults to BadRequest and the current UTC time. Success switches the status to OK, so
/// (NotAuthorized) yields false, BadRequest and that code's name.
/// </summary>
public VideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success = false) : base(success, HttpStatusCode.BadRequest, DateTime.UtcNow, "")
     {
         Success = success;
         ResultCode = resultCode;
         if (string.IsNullOrEmpty(Message))
         {
             Message = resultCode.DisplayName();
         }
         if (success)
         {
             StatusCode = HttpStatusCode.OK;
         }
     }

    /// <summary>
    /// Stays LicenseIsValid (value 0) when the parameterless constructor is used.
    /// </summary>
    public VideoToAiVideoResultCode ResultCode { get; set; }
}
