/*
 * Request body that wraps the effect model to create; the property starts null until set.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;

namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class CreateNewAiEffectRequest
{
    public AiEffectDtoModel AiEffectDtoModel { get; set; } = null!;
}
