/*
 * Response returning an image's metadata after a sync call. Its constructors mirror the
 * UserDataResponse overloads one-to-one.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Image;

public class SyncImageResponse : UserDataResponse
{
    public SyncImageResponse()
    {
    }

    /// <summary>
    /// Only Success and ResultCode are set here. StatusCode is not derived from the code as it is
    /// in PullImageResponse.
    /// </summary>
    public SyncImageResponse(UserDataResultCode resultCode, bool success) : base(resultCode, success)
    {
    }

    public SyncImageResponse(UserDataResultCode resultCode, bool success, HttpStatusCode statusCode,
        DateTime dtStart, string message = "") : base(resultCode, success, statusCode, dtStart, message)
    {
    }

    public SyncImageResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(
        success, statusCode, dtStart, message)
    {
    }

    public ImageDtoModel? Image { get; set; }
}
