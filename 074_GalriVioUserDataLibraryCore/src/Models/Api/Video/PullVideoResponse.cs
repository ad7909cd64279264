/*
 * Response returning one video's metadata. SuccessResponse builds the found case: Success code,
 * success true and HTTP 200 with the video attached.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Video;

public class PullVideoResponse : UserDataResponse
{
    public PullVideoResponse()
    {
    }

    /// <summary>
    /// The base receives only success. ResultCode is assigned afterwards, and StatusCode follows
    /// it: Success gives 200 and every other code gives 400, whatever the success flag.
    /// </summary>
    public PullVideoResponse(bool success, UserDataResultCode resultCode)
        : base(success)
    {
        ResultCode = resultCode;

        if (ResultCode == UserDataResultCode.Success)
            StatusCode = HttpStatusCode.OK;
        else
            StatusCode = HttpStatusCode.BadRequest;
    }

    public PullVideoResponse(bool success, UserDataResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart,
        string message = "") : base(success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }

    public VideoDtoModel? Video { get; set; }

    public static PullVideoResponse SuccessResponse(VideoDtoModel video, DateTime dtStart)
    {
        return new PullVideoResponse(true, UserDataResultCode.Success, HttpStatusCode.OK, dtStart)
        {
            Video = video
        };
    }
}
