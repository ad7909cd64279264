/*
 * Enums for media source, kind, quality, size variant and video processing state; their explicit
 * values mean reordering members does not change their numbers.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Dto;

public enum MediaSource
{
    Local = 0,
    Online = 1,
    Webcam = 2,
    DSLR = 3,
    ActionCamera = 4,
    AiEffectModel = 5,
    GalriVio = 6,
    FaceSwap = 7,
    BackgroundRemover = 8,
    WordPortrait = 9
}

public enum MediaType
{
    Unknown = 0,
    Image = 1,
    Video = 2,
    Document = 3
}

public enum MediaQuality
{
    Thumbnail = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    Original = 4,
    Custom = 5
}

public enum MediaVariantType
{
    Original = 0,
    Thumb = 1,
    Small = 2,
    Medium = 3,
    Large = 4,
    Blur = 5
}

/// <summary>
/// Repeats MediaVariantType's names and numbers exactly, so a value converts between the two by
/// casting.
/// </summary>
public enum ImageVariantType
{
    Original = 0,
    Thumb = 1,
    Small = 2,
    Medium = 3,
    Large = 4,
    Blur = 5
}

public enum VideoProcessingStatus
{
    NotProcessed = 0,
    Queued = 1,
    Processing = 2,
    Completed = 3,
    Failed = 4,
    Cancelled = 5
}
