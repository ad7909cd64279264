/*
 * Two cover media choices with fixed values; LatestTestResult is the type's default.
 */
namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

public enum CoverMediaOptionType
{
    LatestTestResult = 0,
    Custom = 1
}
