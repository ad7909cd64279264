/*
 * Carries the EventCloudId of one event for a lookup.
 */
namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class GetEventVideoToAiVideosRequest
{
    public string EventCloudId { get; set; } = null!;
}
