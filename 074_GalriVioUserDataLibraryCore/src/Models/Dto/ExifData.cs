/*
 * Holds camera and exposure values, an optional capture time and an optional position. The
 * nullable ones can express a missing value; the plain numeric ones read zero until set.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// EXIF values read from an image file.
/// </summary>
public class ExifData
{
    public string? CameraMake { get; set; }
    public string? CameraModel { get; set; }
    public int Orientation { get; set; }
    public int ISO { get; set; }
    public float FocalLength { get; set; }
    public float Aperture { get; set; }
    public float ShutterSpeed { get; set; }
    public DateTime? DateTaken { get; set; }
    public double? GPSLatitude { get; set; }
    public double? GPSLongitude { get; set; }
}
