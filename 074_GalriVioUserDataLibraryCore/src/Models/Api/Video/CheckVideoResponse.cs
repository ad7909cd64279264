/*
 * Response telling whether a video exists, optionally with its metadata. No constructor takes a
 * result code, so ResultCode keeps its default unless assigned.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Video;

public class CheckVideoResponse : UserDataResponse
{
    public CheckVideoResponse()
    {
    }

    public CheckVideoResponse(bool success) : base(success)
    {
    }

    public CheckVideoResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(
        success, statusCode, dtStart, message)
    {
    }

    public VideoDtoModel? Video { get; set; }

    public bool IsExist { get; set; }
}
