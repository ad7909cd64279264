using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api;

/// <summary>
/// Request that connects an AiMotionVideo to an event through a junction.
/// </summary>
public class AiMotionVideoConnectEventRequest
{
    /// <summary>
    /// Nullable, so a body without a junction still deserialises.
    /// </summary>
    public AiMotionVideoEventJunctionDto? Junc { get; set; }
}
