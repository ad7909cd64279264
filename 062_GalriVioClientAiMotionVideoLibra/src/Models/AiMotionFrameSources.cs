using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiMotionVideoLibrary.Models;

/// <summary>
/// Helpers for merging the legacy <c>List&lt;string&gt; MiddleImageCloudIds</c> /
/// <c>string? EndImageCloudId</c> lists with the new <c>List&lt;AiMotionFrameSource&gt; MiddleFrames</c> /
/// <c>AiMotionFrameSource? EndFrame</c> properties. Reads prefer the new typed shape when present and fall back
/// to the legacy lists.
/// </summary>
public static partial class AiMotionFrameSources
{
    /// <summary>
    /// Wraps a bare cloud media id (the legacy string) as a typed <see cref="AiMotionFrameSource"/> source.
    /// </summary>
    /// <remarks>
    /// <c>SourceType.Image == 0</c> is the default, so the explicit assignment is technically optional but
    /// keeps the intent obvious at the call site.
    /// </remarks>
    public static AiMotionFrameSource Image(string? cloudId) => new()
    {
        SourceType = AiMotionFrameSourceType.Image,
        ImageCloudId = cloudId,
    };

    /// <summary>The "cleared" sentinel — an empty <see cref="AiMotionFrameSourceType.Image"/>-slot frame.</summary>
    public static AiMotionFrameSource Cleared() => Image(string.Empty);

    /// <summary><c>true</c> when the frame is missing or carries the "cleared" sentinel (empty Image slot).</summary>
    public static bool IsEmpty(AiMotionFrameSource? frame)
        => frame is null
            || (frame.SourceType == AiMotionFrameSourceType.Image
                && string.IsNullOrEmpty(frame.ImageCloudId));

    /// <summary><c>true</c> when the frame is backed by any non-Image source slot.</summary>
    public static bool IsGenerated(AiMotionFrameSource? frame)
        => frame is not null && frame.SourceType != AiMotionFrameSourceType.Image;

    /// <summary>
    /// Resolves the effective middle frame list — the new <c>List&lt;AiMotionFrameSource&gt;</c> when the
    /// caller supplied one, otherwise the legacy <c>List&lt;string&gt;</c> wrapped as Image-source frames.
    /// </summary>
    public static List<AiMotionFrameSource> Middle(List<AiMotionFrameSource>? frames, List<string>? legacyImageCloudIds)
    {
        if (frames is not null)
        {
            // A non-null new list always wins, even when it is empty, and the legacy ids are then
            // ignored. Null entries are dropped, but cleared-sentinel entries are kept.
            return frames.Where(f => f is not null).ToList();
        }

        // Null or empty legacy ids are skipped, so a null legacy list gives an empty result rather
        // than null.
        return (legacyImageCloudIds ?? new List<string>())
            .Where(id => !string.IsNullOrEmpty(id))
            .Select(Image)
            .ToList();
    }

    /// <summary>
    /// Resolves the effective end frame — new <c>AiMotionFrameSource?</c> when non-null, otherwise the legacy
    /// <c>string?</c> wrapped as an Image-source frame, otherwise <c>null</c>.
    /// </summary>
    public static AiMotionFrameSource? End(AiMotionFrameSource? frame, string? legacyImageCloudId)
    {
        if (frame is not null)
        {
            // A cleared end frame resolves to null and does not fall back to the legacy id, so
            // clearing overrides an older stored value.
            return IsEmpty(frame) ? null : frame;
        }

        // The legacy id is only used when no typed end frame exists at all.
        return string.IsNullOrEmpty(legacyImageCloudId) ? null : Image(legacyImageCloudId);
    }

    /// <summary>Resolves the middle-frame list for a DTO using both the new and legacy properties.</summary>
    public static List<AiMotionFrameSource> Middle(AiMotionVideoDtoModel? data)
        => Middle(data?.MiddleFrames, data?.MiddleImageCloudIds);

    /// <summary>Resolves the end frame for a DTO using both the new and legacy properties.</summary>
    public static AiMotionFrameSource? End(AiMotionVideoDtoModel? data)
        => End(data?.EndFrame, data?.EndImageCloudId);

    /// <summary>
    /// <c>true</c> when any resolved middle or end frame is generated (per <see cref="IsGenerated"/>).
    /// </summary>
    public static bool HasGeneratedFrame(AiMotionVideoDtoModel? data)
        => Middle(data).Any(IsGenerated) || IsGenerated(End(data));
}
