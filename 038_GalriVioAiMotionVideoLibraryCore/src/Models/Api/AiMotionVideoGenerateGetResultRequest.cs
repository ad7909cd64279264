/*
 * Asks for a generation result, identified by the result entity's cloud id.
 */
namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api;

public class AiMotionVideoGenerateGetResultRequest
{
    public string? ResultEntityCloudId { get; set; }
}
