/*
 * Request that carries an event-to-effect junction, which may be null.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class AiEffectConnectEventRequest
{
    public AiEffectEventJunctionDto? Junc { get; set; }
}
