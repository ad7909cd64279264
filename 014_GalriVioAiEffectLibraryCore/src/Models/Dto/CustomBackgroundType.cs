/*
 * Lists custom background kinds; None is zero, the default value.
 */
namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

public enum CustomBackgroundType
{
    None = 0,
    UploadImage = 1,
    WritePrompt = 2,
}
