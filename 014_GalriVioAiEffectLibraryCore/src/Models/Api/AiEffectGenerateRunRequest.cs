/*
 * Generation request whose Data is the effect DTO; prompt needs, time estimate and credit cost are
 * all derived from that effect.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class AiEffectGenerateRunRequest : MediaTransformerGenerateRunRequestBase<AiEffectGenerateInputParameters,
    AiEffectDtoModel>
{
    public InteractivePromptNeeds InteractivePromptNeeds =>
        InteractivePromptNeeds.GetNeeds(Data?.Prompt ?? string.Empty);

    public override int EstimatedGenerationTimeSeconds => Data?.EstimatedGenerationTimeSeconds ?? 10;

    /// <summary>
    /// Test requests pay the test price, and with no Data both cases fall back to 6. For example,
    /// NanoBananaPro4K costs 21 in a test and 42 otherwise.
    /// </summary>
    public override float RequiredCredits => IsTestRequest
        ? Data?.Model?.RequiredTestCredits ?? 6
        : Data?.Model?.RequiredCredits ?? 6;
}
