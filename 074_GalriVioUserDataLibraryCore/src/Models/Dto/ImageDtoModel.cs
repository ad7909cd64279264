namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// An image as the server stores it, with its processed variants.
/// </summary>
public class ImageDtoModel
{
    public string? CloudId { get; set; }
    public string? StreamUrl { get; set; }
    public string? LocalSha256Hash { get; set; }
    public long LocalFileSizeBytes { get; set; }
    public string? OriginalFileName { get; set; }
    public string? FileExtension { get; set; }
    public int ViewCount { get; set; }

    public uint Width { get; set; }
    public uint Height { get; set; }
    public bool HasAlpha { get; set; }
    public MediaQuality Quality { get; set; }
    public MediaSource MediaSource { get; set; }
    public string? MediaSourceName { get; set; }

    public ExifData? ExifData { get; set; }

    // Null means the sender did not list variants.
    public List<ImageVariant>? Variants { get; set; }
}
