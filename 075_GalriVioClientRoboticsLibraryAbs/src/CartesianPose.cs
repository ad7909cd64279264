/*
 * Represents a Cartesian pose as a millimetre position plus a 3x3 rotation matrix, and converts
 * between roll/pitch/yaw angles in degrees and such matrices. The constructor checks only the
 * array shapes.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Konum (mm) ve 3x3 dönme matrisinden oluşan kartezyen poz.
/// </summary>
public sealed class CartesianPose
{
    private const double RadToDeg = 180 / Math.PI;

    public CartesianPose(double[] positionMm, double[,] rotation)
    {
        // Arrays longer than three are accepted; only the first three entries are meant as x, y,
        // z.
        if (positionMm == null || positionMm.Length < 3)
        {
            throw new ArgumentException("Konum 3 eleman olmalı.", nameof(positionMm));
        }
        if (rotation == null || rotation.GetLength(0) != 3 || rotation.GetLength(1) != 3)
        {
            throw new ArgumentException("Dönüş 3x3 olmalı.", nameof(rotation));
        }
        // Both arrays are stored by reference, not copied, so later changes by the caller show
        // through the properties.
        PositionMm = positionMm;
        Rotation = rotation;
    }

    public double[] PositionMm { get; }
    public double[,] Rotation { get; }

    /// <summary>Dönme matrisinin üçüncü sütunu (z ekseni).</summary>
    public double[] ZAxis => new[] { Rotation[0, 2], Rotation[1, 2], Rotation[2, 2] };

    /// <summary>Roll/pitch/yaw açılarından (derece) Rz·Ry·Rx dönme matrisi.</summary>
    public static double[,] RotationFromRpyDegrees(double rx, double ry, double rz)
    {
        var x = rx * Math.PI / 180;
        var y = ry * Math.PI / 180;
        var z = rz * Math.PI / 180;
        var cx = Math.Cos(x);
        var sx = Math.Sin(x);
        var cy = Math.Cos(y);
        var sy = Math.Sin(y);
        var cz = Math.Cos(z);
        var sz = Math.Sin(z);
        // The product Rz·Ry·Rx written out. Example: rx = ry = 0 and rz = 90 give rows [0,-1,0],
        // [1,0,0], [0,0,1].
        return new[,]
        {
            { cz * cy, cz * sy * sx - sz * cx, cz * sy * cx + sz * sx },
            { sz * cy, sz * sy * sx + cz * cx, sz * sy * cx - cz * sx },
            { -sy, cy * sx, cy * cx },
        };
    }

    /// <summary>Dönme matrisinden roll/pitch/yaw açıları (derece). Gimbal kilidinde yaw 0 alınır.</summary>
    public static double[] RpyDegreesFromRotation(double[,] r)
    {
        // The second Atan2 argument equals |cos pitch| and is never negative, so pitch always lies
        // in [-90°, 90°].
        var pitch = Math.Atan2(-r[2, 0], Math.Sqrt(r[0, 0] * r[0, 0] + r[1, 0] * r[1, 0]));
        double roll, yaw;
        // At pitch ±90° roll and yaw act about the same axis and cannot be separated. Yaw is fixed
        // at 0 and the whole turn goes into roll, read from r[1,2] and r[1,1].
        if (Math.Abs(Math.Cos(pitch)) < 1e-9)
        {
            yaw = 0;
            roll = Math.Atan2(-r[1, 2], r[1, 1]);
        }
        else
        {
            roll = Math.Atan2(r[2, 1], r[2, 2]);
            yaw = Math.Atan2(r[1, 0], r[0, 0]);
        }
        // The order is roll, pitch, yaw, matching the rx, ry, rz arguments of
        // RotationFromRpyDegrees.
        return new[] { roll * RadToDeg, pitch * RadToDeg, yaw * RadToDeg };
    }
}
