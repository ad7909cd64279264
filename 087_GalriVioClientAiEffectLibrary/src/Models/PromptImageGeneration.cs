/*
 * Builds a generation request from a bare prompt with provider and quality pinned to the public
 * constants, so callers can read the same fixed choice.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiEffectLibrary.Models;

public static class PromptImageGeneration
{
    public const AiEffectProvider Provider = AiEffectProvider.Grok;
    public const AiEffectQuality Quality = AiEffectQuality.QualityLow;

    public static AiEffectDtoModel CreateData(string prompt)
    {
        return new AiEffectDtoModel
        {
            Prompt = prompt,
            Provider = Provider,
            Quality = Quality
        };
    }
}
