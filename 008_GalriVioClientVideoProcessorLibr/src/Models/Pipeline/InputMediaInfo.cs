/*
 * Describes probed input media and derives its on-screen size from the rotation.
 */
namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

public sealed record InputMediaInfo(
    int    Width,
    int    Height,
    double DurationSec,
    int    RotationDegrees,
    double Fps,
    string AudioCodec,
    bool   IsImage,
    string VideoCodec,
    bool   HasAudio = true
)
{
    /// <summary>
    /// Only 90 and 270 swap the axes, so 1920x1080 at 90 gives (1080, 1920); any other value keeps
    /// the stored order.
    /// </summary>
    public (int Width, int Height) DisplayDims =>
        (RotationDegrees == 90 || RotationDegrees == 270) ? (Height, Width) : (Width, Height);
}
