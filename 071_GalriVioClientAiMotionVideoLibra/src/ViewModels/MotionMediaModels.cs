using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels
{
    // Prompt @ token with its label key and number.
    public sealed record MotionPromptToken(string Token, string LabelKey, int Number);

    // Slot address for image-only pickers.
    public enum MotionInputImageSlot { Middle = 0, End = 1, Reference = 2 }

    /// <summary>
    /// One input slot holds a loaded image, a loaded video, only a cloud id awaiting lookup, or a
    /// frame generated at run time.
    /// </summary>
    public sealed class MotionInputMediaItem
    {
        /// <summary>
        /// The image is settable after creation so AttachImage can fill it; the video is fixed at
        /// construction.
        /// </summary>
        public ImageLocalEntity? Image { get; private set; }
        public VideoLocalEntity? Video { get; private init; }

        // Source-of-truth for cloud id before async local-db enrichment fills Image/Video.
        public string? StoredCloudId { get; private init; }

        public bool IsVideo { get; private init; } = false;

        /// <summary>
        /// This is 0 for cloud-id-only and frame-source items; the image wins if both are set.
        /// </summary>
        public int LocalId => Image?.LocalId ?? Video?.LocalId ?? 0;
        /// <summary>
        /// Once an entity is present its own cloud id is used, and null becomes "" rather than
        /// falling back to StoredCloudId.
        /// </summary>
        public string CloudId => Image is not null ? Image.CloudId ?? "" : Video is not null ? Video.CloudId ?? "" : StoredCloudId ?? "";

        /// <summary>
        /// This is 0 for images and for videos not yet loaded.
        /// </summary>
        public double Seconds => Video?.Duration.TotalSeconds ?? 0d;

        public static MotionInputMediaItem FromImage(ImageLocalEntity image) => new() { Image = image };

        public static MotionInputMediaItem FromVideo(VideoLocalEntity video) => new() { Video = video, IsVideo = true };

        // Hydration path: DTO only carries cloud id, async local-db fetch fills Image/Video.
        public static MotionInputMediaItem FromCloudId(string cloudId, bool isVideo) => new() { StoredCloudId = cloudId, IsVideo = isVideo };

        // Frame source: instead of uploading a local image, this slot can synthesise one at run time
        // from a prompt or from an AI effect.
        public AiMotionFrameSourceType FrameSourceType { get; set; } = AiMotionFrameSourceType.Image;

        public int FrameAiEffectCoverLocalId { get; set; } = 0;

        public static MotionInputMediaItem FromFrameSource(AiMotionFrameSourceType type) => new() { FrameSourceType = type };

        /// <summary>
        /// This resets the source to Image but leaves the prompt and effect fields as they were.
        /// </summary>
        public void AttachImage(ImageLocalEntity image)
        {
            Image = image;
            FrameSourceType = AiMotionFrameSourceType.Image;
        }

        public string FramePrompt { get; set; } = "";
        public string FrameAiEffectCloudId { get; set; } = "";
        public string FrameAiEffectName { get; set; } = "";
    }
}
