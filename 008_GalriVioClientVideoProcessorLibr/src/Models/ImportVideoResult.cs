/*
 * Reports the outcome of a video import as a BasicResponse with an empty message, optionally
 * carrying the resulting local video entity.
 */
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;

namespace GalriVio.Client.VideoProcessorLibrary.Models;

public class ImportVideoResult : BasicResponse
{
    public ImportVideoResult()
    {
    }

    public ImportVideoResult(bool success) : base(success, "")
    {
    }

    public ImportVideoResult(bool success, VideoLocalEntity video) : base(success, "")
    {
        // A null video throws here, so a result built with this constructor always carries a
        // video.
        Video = video ?? throw new ArgumentNullException(nameof(video));
    }

    public VideoLocalEntity? Video { get; set; }
}
