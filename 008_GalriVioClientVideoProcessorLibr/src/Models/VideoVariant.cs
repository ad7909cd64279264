/*
 * Describes one encoded rendition of a video, covering its dimensions, bitrate, local and remote
 * locations, size, quality and codec, and can duplicate itself.
 */
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoProcessorLibrary.Models;

public class VideoVariant
{
    /// <summary>
    /// Each new instance gets a fresh id, but Clone overwrites it with the source's id.
    /// </summary>
    public Guid   Id          { get; set; } = Guid.NewGuid();
    public string Name        { get; set; } = "";   // "1080p_60fps", "720p"...
    public int    Width       { get; set; }
    public int    Height      { get; set; }
    public long   Bitrate     { get; set; }         // bps
    public string LocalPath   { get; set; } = "";
    public string RemoteUrl   { get; set; } = "";
    public long   FileSizeBytes { get; set; }
    /// <summary>
    /// Stamped in UTC at construction; Clone replaces it with the source's timestamp.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    
    public MediaQuality? Quality { get; set; }
    public string? Codec { get; set; } // "h264", "hevc", "av1"

    /// <summary>
    /// Copies every property one by one, including Id and CreatedAt, so the copy shares the
    /// original's identity; Quality is assigned directly rather than rebuilt.
    /// </summary>
    public VideoVariant Clone()
    {
        return new VideoVariant
        {
            Id             = Id,
            Name           = Name,
            Width          = Width,
            Height         = Height,
            Bitrate        = Bitrate,
            LocalPath      = LocalPath,
            RemoteUrl      = RemoteUrl,
            FileSizeBytes  = FileSizeBytes,
            Quality        = Quality,
            Codec          = Codec,
            CreatedAt      = CreatedAt
        };
    }
}
