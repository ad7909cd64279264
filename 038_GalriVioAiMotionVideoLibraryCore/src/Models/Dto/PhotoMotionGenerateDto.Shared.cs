/*
 * Declares enums for generative image source, frame source and cover media choices.
 */
namespace GalriVio.AiMotionVideoLibrary.Core.Models.Dto
{
    /// <summary>
    /// None is 0 here, while AiMotionFrameSourceType starts at Image.
    /// </summary>
    public enum GenerativeImageSourceType { None, Prompt, AiEffect }

    public enum AiMotionFrameSourceType { Image, Prompt, AiEffect }

    public enum CoverMediaOptionType { LatestTestResult, Custom, DefaultFirstSourceMedia, FromStorage, None, UserSelectedCoverMedia }
}
