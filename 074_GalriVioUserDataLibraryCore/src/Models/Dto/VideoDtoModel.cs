/*
 * Carries one video's data as settable properties with no logic. It groups identity and stream
 * address, local file facts, picture size and source, stream and codec details, processing state
 * with its times and error, and the cover image. The enum values come from MediaQuality,
 * MediaSource and VideoProcessingStatus.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// A video as the server stores it.
/// </summary>
public class VideoDtoModel
{
    public string? CloudId { get; set; }
    public string? StreamUrl { get; set; }
    public string? LocalSha256Hash { get; set; }
    public long LocalFileSizeBytes { get; set; }
    public string? OriginalFileName { get; set; }
    public string? FileExtension { get; set; }

    /// <summary>
    /// Unsigned, so a size can never be negative; an unset size reads zero.
    /// </summary>
    public uint Width { get; set; }
    public uint Height { get; set; }
    public bool HasAlpha { get; set; }
    public MediaQuality Quality { get; set; }
    public MediaSource MediaSource { get; set; }
    public string? MediaSourceName { get; set; }

    public TimeSpan Duration { get; set; }
    public double FrameRate { get; set; }
    public float Bitrate { get; set; }
    public string? VideoCodec { get; set; }
    public string? AudioCodec { get; set; }
    public int AudioChannels { get; set; }
    public int AudioSampleRate { get; set; }
    public bool IsStreamable { get; set; }

    public VideoProcessingStatus ProcessingStatus { get; set; }
    /// <summary>
    /// Both times are nullable, so either can be absent; nothing here ties them to
    /// ProcessingStatus.
    /// </summary>
    public DateTime? ProcessingStartedAt { get; set; }
    public DateTime? ProcessingCompletedAt { get; set; }
    public string? ProcessingError { get; set; }

    public string? CoverImageCloudlId { get; set; }
    public TimeSpan? CoverImageFrameTime { get; set; }
}
