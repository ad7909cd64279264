/*
 * Lists effect styles; Stylized is zero and so is the default.
 */
namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

public enum AiEffectStyle
{
    Stylized = 0,
    UltraHDStylized = 1,
    Realistic = 2,
}
