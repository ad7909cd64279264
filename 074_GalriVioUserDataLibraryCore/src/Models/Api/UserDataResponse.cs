/*
 * Extends ApiResponse with a UserDataResultCode. The short constructors assign Success, and
 * optionally ResultCode, directly without touching status or timing. The longer ones pass success,
 * HTTP status, start time and message to ApiResponse, then set ResultCode. SuccessResponse yields
 * Success, true and HTTP 200.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Models.Api;

public class UserDataResponse : ApiResponse
{
    public UserDataResponse()
    {
    }

    public UserDataResponse(bool success)
    {
        Success = success;
    }

    /// <summary>
    /// Leaves StatusCode and the start time at the ApiResponse defaults.
    /// </summary>
    public UserDataResponse(UserDataResultCode resultCode, bool success)
    {
        Success = success;
        ResultCode = resultCode;
    }

    public UserDataResponse(bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "")
        : base(success, httpStatusCode, dtStart, message)
    {
    }

    public UserDataResponse(UserDataResultCode resultCode, bool success, HttpStatusCode httpStatusCode,
        DateTime dtStart, string message = "") : base(success, httpStatusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }

    public UserDataResultCode ResultCode { get; set; }

    public static UserDataResponse SuccessResponse(DateTime dtStart)
    {
        return new UserDataResponse(UserDataResultCode.Success, true, HttpStatusCode.OK, dtStart);
    }
}
