/*
 * Lists camera shot sizes; None is zero, so a default value selects no shot size.
 */
namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

public enum ShotSize
{
    None = 0,
    FullShot = 1,
    ThreeQuarterShot = 2,
    MediumShot = 3,
    MediumCloseUp = 4,
    CloseUp = 5,
    ExtremeCloseUp = 6,
    CowboyShot = 7,
    WideShot = 8,
    EstablishingShot = 9
}
