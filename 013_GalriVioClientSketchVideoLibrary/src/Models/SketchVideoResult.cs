namespace GalriVio.Client.SketchVideoLibrary.Models
{
    /// <summary>
    /// Success is true only when a video was added with an id above 0. FrameCount and
    /// RenderMilliseconds are still filled when the session changed.
    /// </summary>
    public sealed class SketchVideoResult
    {
        public bool Success { get; init; }
        /// <summary>Eklenen video medyasının LocalId'si; eklenemediyse 0.</summary>
        public int VideoLocalId { get; init; }
        public int LineArtImageLocalId { get; init; }
        public string? LineArtImageCloudId { get; init; }
        public string? AiEffectResultCloudId { get; init; }
        /// <summary>Line-art AI içeriği reddetti.</summary>
        public bool ContentRejected { get; init; }
        /// <summary>Render bittiğinde oturum başkasına geçmişse video o oturuma EKLENMEDİ.</summary>
        public bool SessionChanged { get; init; }
        /// <summary>
        /// Null on success. Set on every failure path.
        /// </summary>
        public string? FailureReason { get; init; }
        public int FrameCount { get; init; }
        public long RenderMilliseconds { get; init; }
    }
}
