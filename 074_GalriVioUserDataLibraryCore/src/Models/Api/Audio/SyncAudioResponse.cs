/*
 * Response for an audio sync, adding the optional resulting audio DTO to UserDataResponse.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Audio;

public class SyncAudioResponse : UserDataResponse
{
    public AudioDtoModel? Audio { get; set; }

    /// <summary>
    /// Every constructor only forwards to the matching UserDataResponse constructor; none sets
    /// Audio, so it stays null until assigned.
    /// </summary>
    public SyncAudioResponse()
    {
    }

    public SyncAudioResponse(UserDataResultCode resultCode, bool success)
        : base(resultCode, success)
    {
    }

    public SyncAudioResponse(UserDataResultCode resultCode, bool success,
        HttpStatusCode statusCode, DateTime dtStart, string? message = "")
        : base(resultCode, success, statusCode, dtStart, message)
    {
    }

    public SyncAudioResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string? message = "")
        : base(success, statusCode, dtStart, message)
    {
    }
}
