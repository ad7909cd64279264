/*
 * Request with a count and id/version entries to except; Count is zero unless set.
 */
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class GetPublicAiEffectRequest
{
    public int Count { get; set; }
    public List<EntityVersionCheckModel> ExceptIds { get; set; } = new();
}
