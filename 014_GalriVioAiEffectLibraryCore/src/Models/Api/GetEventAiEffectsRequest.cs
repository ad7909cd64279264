/*
 * Request identifying an event by its cloud id for fetching that event's AI effects.
 */
namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class GetEventAiEffectsRequest
{
    public string EventCloudId { get; set; } = null!;
}
