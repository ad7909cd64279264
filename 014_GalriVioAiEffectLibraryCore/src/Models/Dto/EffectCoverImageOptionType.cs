/*
 * Lists cover-image sources; LatestTestResult is zero and so is the default.
 */
namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

public enum EffectCoverImageOptionType
{
    LatestTestResult = 0,
    CustomImage = 1,
}
