/*
 * Request carrying id/version entries to except from the caller's own effect list; it starts
 * empty.
 */
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class GetOwnAiEffectRequest
{
    public List<EntityVersionCheckModel> ExceptIds { get; set; } = new();
}
