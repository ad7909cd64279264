/*
 * Response reporting whether an image exists (IsExist) and, optionally, that image's metadata. The
 * longer constructors forward to UserDataResponse unchanged.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Image;

public class CheckImageResponse : UserDataResponse
{
    public CheckImageResponse()
    {
    }

    /// <summary>
    /// Sets only ResultCode and Success, so StatusCode and the start time stay at whatever the base
    /// defaults are.
    /// </summary>
    public CheckImageResponse(UserDataResultCode resultCode, bool success)
        : base(resultCode, success)
    {
    }

    public CheckImageResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart,
        string message = "") : base(resultCode, success, statusCode, dtStart, message)
    {
    }

    public CheckImageResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(
        success, statusCode, dtStart, message)
    {
    }

    public ImageDtoModel? Image { get; set; }

    public bool IsExist { get; set; }
}
