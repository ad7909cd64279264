namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// One processed output of an image. Url is the remote URL.
/// </summary>
public class ImageVariant
{
    public ImageVariantType VariantType { get; set; }
    public MediaQuality Quality { get; set; }
    public uint Width { get; set; }
    public uint Height { get; set; }
    public DateTime CreatedAt { get; set; }
    public long FileSizeBytes { get; set; }
    public string? Url { get; set; }
}
