/*
 * Describes one keyframe or end-frame slot: its source kind plus optional image, prompt and effect
 * ids.
 */
namespace GalriVio.AiMotionVideoLibrary.Core.Models.Dto;

public class AiMotionFrameSource
{
    public AiMotionFrameSourceType SourceType { get; set; }
    public string? ImageCloudId { get; set; }
    public string? Prompt { get; set; }
    public string? AiEffectCloudId { get; set; }
}
