/*
 * Carries the event–AI video junction to be connected.
 */
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class VideoToAiVideoConnectEventRequest
{
    public VideoToAiVideoEventJunctionDto Junc { get; set; } = null!;
}
