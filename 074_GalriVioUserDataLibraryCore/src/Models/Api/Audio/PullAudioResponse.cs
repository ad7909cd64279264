/*
 * Response for pulling one audio item, adding an optional audio DTO to UserDataResponse and, when
 * no status is passed, deriving the HTTP status from the result code.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Audio;

public class PullAudioResponse : UserDataResponse
{
    public AudioDtoModel? Audio { get; set; }

    public PullAudioResponse()
    {
    }

    /// <summary>
    /// Status comes from the code alone: Success gives 200 OK, any other code, such as
    /// AudioNotFound, gives 400 BadRequest, whatever the success flag says.
    /// </summary>
    public PullAudioResponse(bool success, UserDataResultCode resultCode)
        : base(resultCode, success)
    {
        ResultCode = resultCode;

        if (ResultCode == UserDataResultCode.Success)
        {
            StatusCode = HttpStatusCode.OK;
            return;
        }

        StatusCode = HttpStatusCode.BadRequest;
    }

    public PullAudioResponse(bool success, UserDataResultCode resultCode,
        HttpStatusCode statusCode, DateTime dtStart, string? message = "")
        : base(resultCode, success, statusCode, dtStart, message)
    {
        ResultCode = resultCode;
    }

    /// <summary>
    /// Builds a successful response with OK status and an empty message, then attaches the audio
    /// DTO, since no constructor takes one.
    /// </summary>
    public static PullAudioResponse SuccessResponse(AudioDtoModel audio, DateTime dtStart)
    {
        var preResponse = new PullAudioResponse(true, UserDataResultCode.Success,
            HttpStatusCode.OK, dtStart, "");
        preResponse.Audio = audio;

        return preResponse;
    }
}
