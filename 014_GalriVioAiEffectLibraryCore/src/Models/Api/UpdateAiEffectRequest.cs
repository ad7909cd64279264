/*
 * Update request carrying the edited effect, the server version the caller expects, and an
 * optional change set; Changes may be null.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.SyncLibrary.Core.Models.Api;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class UpdateAiEffectRequest
{
    public AiEffectDtoModel AiEffectDtoModel { get; set; } = null!;
    public long ExpectedServerVersion { get; set; }
    public SyncChangeSet? Changes { get; set; }
}
