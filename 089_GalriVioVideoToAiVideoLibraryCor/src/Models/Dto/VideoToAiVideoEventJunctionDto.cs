using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

/// <summary>
/// Event ile AI video arasindaki baglanti (junction).
/// </summary>
public class VideoToAiVideoEventJunctionDto : JunctionDtoBase
{
    /// <summary>
    /// Both ids are nullable. The junction links an event to an AI video.
    /// </summary>
    public string? EventCloudId { get; set; }
    public string? VideoToAiVideoCloudId { get; set; }
}
