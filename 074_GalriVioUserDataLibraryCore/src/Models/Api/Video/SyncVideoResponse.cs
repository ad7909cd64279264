/*
 * Response returning a video's metadata after a sync. No constructor sets ResultCode, so it keeps
 * its default unless assigned.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Video;

public class SyncVideoResponse : UserDataResponse
{
    public SyncVideoResponse()
    {
    }

    public SyncVideoResponse(bool success) : base(success)
    {
    }

    public SyncVideoResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(
        success, statusCode, dtStart, message)
    {
    }

    public VideoDtoModel Video { get; set; }
}
