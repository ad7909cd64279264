/*
 * Response that returns one image's metadata. SuccessResponse is the shortcut for a found image:
 * Success code, success true and HTTP 200.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Image;

public class PullImageResponse : UserDataResponse
{
    public PullImageResponse()
    {
    }

    /// <summary>
    /// StatusCode depends on the result code, not on the success flag. Any code other than Success
    /// gives 400, even when success is true.
    /// </summary>
    public PullImageResponse(bool success, UserDataResultCode resultCode)
        : base(resultCode, success)
    {
        ResultCode = resultCode;

        if (ResultCode == UserDataResultCode.Success)
            StatusCode = HttpStatusCode.OK;
        else
            StatusCode = HttpStatusCode.BadRequest;
    }

    public PullImageResponse(bool success, UserDataResultCode resultCode, HttpStatusCode statusCode,
        DateTime dtStart,
        string message = "") : base(resultCode, success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }

    public ImageDtoModel? Image { get; set; }


    public static PullImageResponse SuccessResponse(ImageDtoModel image, DateTime dtStart)
    {
        return new PullImageResponse(true, UserDataResultCode.Success, HttpStatusCode.OK, dtStart)
        {
            Image = image
        };
    }
}
