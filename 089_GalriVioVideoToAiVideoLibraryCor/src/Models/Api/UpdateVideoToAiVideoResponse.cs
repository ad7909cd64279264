/*
 * Reply to an update: the shared base response plus the server's version, its update time, the
 * updated DTO and a list of sync conflicts.
 */
using System.Net;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.SyncLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class UpdateVideoToAiVideoResponse : VideoToAiVideoResponse
{
    public UpdateVideoToAiVideoResponse()
    {
    }

    public UpdateVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success) : base(resultCode, success)
    {
        // Message is replaced outright here.
        Message = resultCode.DisplayName();
    }

    public UpdateVideoToAiVideoResponse(VideoToAiVideoResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(success, resultCode, statusCode, dtStart, message)
    {
        if (string.IsNullOrEmpty(Message))
            Message = resultCode.DisplayName();
    }

    /// <summary>
    /// Sunucudaki sürüm.
    /// </summary>
    public long ServerVersion { get; set; }
    /// <summary>
    /// SuccessResponse does not set this, so it keeps DateTime's default unless the caller assigns
    /// it.
    /// </summary>
    public DateTime ServerUpdatedAtUtc { get; set; }

    public VideoToAiVideoDtoModel? VideoToAiVideo { get; set; }

    /// <summary>
    /// Çakışan değişiklikler.
    /// </summary>
    public List<SyncConflict> Conflicts { get; set; } = new();

    /// <summary>
    /// Sets only VideoToAiVideo; ServerVersion stays 0 and Conflicts stays the empty list, so
    /// callers fill those afterwards when they matter.
    /// </summary>
    public static UpdateVideoToAiVideoResponse SuccessResponse(VideoToAiVideoDtoModel videoToAiVideo, DateTime dtStart)
    {
        return new UpdateVideoToAiVideoResponse(VideoToAiVideoResultCode.Success, true, HttpStatusCode.OK, dtStart, "") { VideoToAiVideo = videoToAiVideo };
    }
}
