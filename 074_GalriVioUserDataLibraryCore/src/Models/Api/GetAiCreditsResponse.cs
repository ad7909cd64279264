/*
 * Response carrying an account's AI credit count as a float on top of the common UserDataResponse
 * fields. Its constructors pass the result code, success flag, HTTP status, start time and message
 * to the base.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Models.Api;

public class GetAiCreditsResponse : UserDataResponse
{
    public GetAiCreditsResponse()
    {
    }

    public GetAiCreditsResponse(UserDataResultCode resultCode, bool success, HttpStatusCode httpStatusCode,
        DateTime dtStart, string message = "")
        : base(resultCode, success, httpStatusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }

    public GetAiCreditsResponse(bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "")
        : base(success, httpStatusCode, dtStart, message)
    {
    }

    public float CreditsCount { get; set; }
}
