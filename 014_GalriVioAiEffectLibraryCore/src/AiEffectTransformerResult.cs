/*
 * Exposes a single constant key string for AI effect transformer results.
 */
using GalriVio.UserDataLibrary.Core.Constants;

namespace GalriVio.AiEffectLibrary.Core;

public static class AiEffectTransformerResult
{
    public const string Key = "aieffect";
}
