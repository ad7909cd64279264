/*
 * Three model and resolution enums with explicit, stable numbers.
 */
namespace GalriVio.VideoToAiVideoLibrary.Core.Models;

public enum VideoToAiVideoModelType
{
    Grok = 0,
    GeminiOmniExtend = 1,
    GeminiOmniEdit = 2,
    Seedance20Fast = 3
}

public enum VideoToAiVideoQuality
{
    Default = 0,
    Res720p = 1,
    Res1080p = 2
}

/// <summary>
/// The order differs from VideoToAiVideoQuality, where 720p is 1 and not 0.
/// </summary>
public enum VideoToAiVideoResultResolution
{
    Res720p = 0,
    Res480p = 1,
    Res1080p = 2
}
