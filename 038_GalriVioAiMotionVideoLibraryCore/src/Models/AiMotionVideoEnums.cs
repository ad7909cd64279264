/*
 * Declares small enums for model, quality, result resolution and aspect ratio choices.
 */
namespace GalriVio.AiMotionVideoLibrary.Core.Models
{
    /// <summary>
    /// Kling4 = 5 leaves 4 unused, so Wan3 is 6, GeminiOmni 7 and GalriVio 8.
    /// </summary>
    public enum AiMotionModelType { Hailuo, Kling, Grok, Genjutsu, Kling4 = 5, Wan3, GeminiOmni, GalriVio }
    public enum AiMotionQuality { Default, Res480p, Res720p, Res768p, Res1080p }
    /// <summary>
    /// Res720p is 0 here, while in AiMotionQuality 0 is Default.
    /// </summary>
    public enum AiMotionResultResolution { Res720p, Res480p, Res1080p }
    public enum AiMotionAspectRatio { Auto, Landscape16x9, Portrait9x16 }
}
