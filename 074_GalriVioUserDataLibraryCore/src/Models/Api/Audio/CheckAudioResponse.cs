/*
 * Extends UserDataResponse with an optional audio DTO and an IsExist flag for an audio check.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Audio;

public class CheckAudioResponse : UserDataResponse
{
    public AudioDtoModel? Audio { get; set; }

    public bool IsExist { get; set; }

    /// <summary>
    /// This constructor leaves Audio null and IsExist false; the others only forward their
    /// arguments to the matching base constructor and set neither property, so both must be
    /// assigned afterwards.
    /// </summary>
    public CheckAudioResponse()
    {
    }

    public CheckAudioResponse(UserDataResultCode resultCode, bool success)
        : base(resultCode, success)
    {
    }

    public CheckAudioResponse(UserDataResultCode resultCode, bool success,
        HttpStatusCode statusCode, DateTime dtStart, string? message = "")
        : base(resultCode, success, statusCode, dtStart, message)
    {
    }

    public CheckAudioResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string? message = "")
        : base(success, statusCode, dtStart, message)
    {
    }
}
