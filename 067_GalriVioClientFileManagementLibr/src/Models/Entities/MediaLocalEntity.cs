using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.FileManagementLibrary.Models.Entities;

/// <summary>
/// A visual media file (image or video) in the local cache: a <see cref="FileLocalEntity"/>
/// with its media type, pixel size, alpha, quality and source.
/// </summary>
public abstract class MediaLocalEntity : FileLocalEntity
{
    public MediaType MediaType { get; set; }

    public uint Width { get; set; }

    public uint Height { get; set; }

    public bool HasAlpha { get; set; }

    public MediaQuality Quality { get; set; }

    public MediaSource MediaSource { get; set; }

    public string? MediaSourceName { get; set; }

    public string? Alt { get; set; }

    public string? Copyright { get; set; }

    public int ViewCount { get; set; }

    public DateTime LastViewedAt { get; set; }

    /// <summary>
    /// A guest is waiting for this media, so its cloud sync goes ahead of the queue.
    /// </summary>
    public bool GuestWaiting { get; set; }

    /// <summary>Width divided by height; 0 while the height is unknown.</summary>
    public double AspectRatio => Height > 0 ? (double)Width / Height : 0;
}
