/*
 * Holds the camera position from a joint vector and, when a target was supplied, its placement
 * relative to that target. Without a target all metric properties stay null, and ToString prints
 * only the camera coordinates.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Bir joint vektöründe kameranın konumu ve hedefe göre yerleşimi.
/// </summary>
public sealed class PointDescription
{
    public double? HorizontalDistanceMm { get; init; }
    public double? HeightAboveTargetMm { get; init; }
    public double? DistanceMm { get; init; }
    public double? AzimuthDeg { get; init; }
    public double? AimErrorDeg { get; init; }

    public override string ToString()
    {
        return $"kamera ({CameraMm[0]:F0}, {CameraMm[1]:F0}, {CameraMm[2]:F0}) mm"
            + (HorizontalDistanceMm.HasValue
                ? $", kişiye yatay {HorizontalDistanceMm:F0} mm, yükseklik {HeightAboveTargetMm:+0;-0} mm, düz {DistanceMm:F0} mm, açı {AzimuthDeg:F0}°, bakış hatası {AimErrorDeg:F1}°"
                : "");
    }

    /// <summary>
    /// Defaults to a zero vector, so ToString, which indexes three elements, also works on an
    /// instance built without a camera position.
    /// </summary>
    public double[] CameraMm { get; init; } = new double[3];
}
