using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Dto;

/// <summary>
/// Many-to-many junction between the event family and AiMotionVideoDtoModel.
/// </summary>
public class AiMotionVideoEventJunctionDto : JunctionDtoBase
{
    /// <summary>
    /// Each record is one event-to-video link; both ids are nullable here.
    /// </summary>
    public string? EventCloudId { get; set; }
    public string? AiMotionVideoCloudId { get; set; }
}
