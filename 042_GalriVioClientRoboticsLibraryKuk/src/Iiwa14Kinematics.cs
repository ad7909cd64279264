#nullable enable

using System;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.KukaLibrary.Services;

/// <summary>
/// KUKA LBR iiwa 14 R820 (14 kg yük, 820 mm erişim) için ileri kinematik.
/// Yedi döner eklemin sabit origin dönüşümleri (mm / rad) ve flanş ofseti (<see cref="FlangeOffsetMm"/>) kullanılır.
/// Dönüşüm zinciri robot tabanına göredir.
/// </summary>
public static class Iiwa14Kinematics
{
    /// <summary>
    /// Yedi eklemin origin değerleri sırasıyla: x, y, z (mm), roll, pitch, yaw (rad).
    /// </summary>
    private static readonly double[][] JointOrigins =
    [
        [0.0, 0.0, 157.5, 0.0, 0.0, 0.0],                              // joint_0: rpy (0, 0, 0)
        [0.0, 0.0, 202.5, 1.57079632679, 0.0, 3.14159265359],          // joint_1: origin.xyz (0, 0, 202.5), rpy (pi/2, 0, pi)
        [0.0, 204.5, 0.0, 1.57079632679, 0.0, 3.14159265359],          // joint_2: origin.xyz (0, 204.5, 0), rpy (pi/2, 0, pi)
        [0.0, 0.0, 215.5, 1.57079632679, 0.0, 0.0],                    // joint_3: origin.xyz (0, 0, 215.5), rpy (pi/2, 0, 0)
        [0.0, 184.5, 0.0, -1.57079632679, 3.14159265359, 0.0],         // joint_4: origin.xyz (0, 184.5, 0), rpy (-pi/2, pi, 0)
        [0.0, 0.0, 215.5, 1.57079632679, 0.0, 0.0],                    // joint_5: origin.xyz (0, 0, 215.5), rpy (pi/2, 0, 0)
        [0.0, 81.0, 0.0, -1.57079632679, 3.14159265359, 0.0],          // joint_6: origin.xyz (0, 81, 0), rpy (-pi/2, pi, 0)
    ];

    /// <summary>
    /// Son eklemden flanşa olan ofset (mm).
    /// </summary>
    public static readonly double[] FlangeOffsetMm = [0.0, 0.0, 45.0];

    /// <summary>Küresel hız ve eklem ivme sınırları.</summary>
    public static readonly TrajectoryLimits Limits = new(
        maxJointSpeedDegPerS: 128.25,
        maxTcpSpeedMmPerS: 1900.0,
        samplePeriodS: 0.008,
        perJointSpeedDegPerS: [80.75, 80.75, 95.0, 71.25, 123.5, 128.25, 128.25]);

    /// <summary>Eklem limitleri (deg).</summary>
    public static readonly double[][] JointLimitsDeg =
    [
        [-170.0, 170.0], // A1: ±170
        [-120.0, 120.0], // A2: ±120
        [-170.0, 170.0], // A3: ±170
        [-120.0, 120.0], // A4: ±120
        [-170.0, 170.0], // A5: ±170
        [-120.0, 120.0], // A6: ±120
        [-175.0, 175.0], // A7: ±175
    ];

    /// <summary>
    /// Eklem konumlarından (derece) ileri kinematik.
    /// <paramref name="jointsDeg"/>: 7 eklem açısı (derece). Sonuç flanş çerçevesi + <see cref="FlangeOffsetMm"/>.
    /// </summary>
    public static CartesianPose Forward(double[] jointsDeg)
    {
        // Only the first seven entries are read, so a longer array is accepted and its extra
        // values are ignored. Null gets ArgumentException, not ArgumentNullException.
        if (jointsDeg is null || jointsDeg.Length < 7)
        {
            throw new ArgumentException("iiwa için 7 eklem gerekir.", nameof(jointsDeg));
        }

        double[,] transform = Identity();
        // Each joint right-multiplies its fixed origin first and then its rotation about the new
        // local z axis. Swapping the two would turn the joint about the parent's axis instead.
        for (int index = 0; index < 7; index++)
        {
            double[] origin = JointOrigins[index];
            transform = Multiply(transform, Transform(Rpy(origin[3], origin[4], origin[5]), origin[0], origin[1], origin[2]));

            // Degrees to radians, e.g. 90 → π/2 ≈ 1.5708.
            double theta = jointsDeg[index] * Math.PI / 180.0;
            double[,] rotateZ = new[,]
            {
                { Math.Cos(theta), -Math.Sin(theta), 0.0 },
                { Math.Sin(theta), Math.Cos(theta), 0.0 },
                { 0.0, 0.0, 1.0 },
            };
            transform = Multiply(transform, Transform(rotateZ, 0.0, 0.0, 0.0));
        }

        // The offset is applied after joint 7's rotation, so it points along that joint's rotated
        // z axis. With all angles 0 the offsets stack straight up:
        // 157.5+202.5+204.5+215.5+184.5+215.5+81+45 gives (0, 0, 1306) mm with identity rotation.
        transform = Multiply(transform, Transform(new[,] { { 1.0, 0.0, 0.0 }, { 0.0, 1.0, 0.0 }, { 0.0, 0.0, 1.0 } },
                                                   FlangeOffsetMm[0], FlangeOffsetMm[1], FlangeOffsetMm[2]));

        var rotation = new double[3, 3];
        for (int row = 0; row < 3; row++)
        {
            for (int column = 0; column < 3; column++)
            {
                rotation[row, column] = transform[row, column];
            }
        }

        // Position is the last column of the 4×4 matrix and orientation is its upper-left 3×3
        // block.
        return new CartesianPose(new[] { transform[0, 3], transform[1, 3], transform[2, 3] }, rotation);
    }

    /// <summary>Aynı hesabı tamamlanmış bir görev olarak döner.</summary>
    public static System.Threading.Tasks.Task<CartesianPose> ForwardAsync(double[] jointsDeg, System.Threading.CancellationToken cancellationToken)
    {
        // Forward runs before the task is created, so bad input throws from this call itself, not
        // from the returned task. The token is not checked.
        return System.Threading.Tasks.Task.FromResult(Forward(jointsDeg));
    }

    /// <summary>URDF RPY=(r, p, y) — dönüşüm sırası matris çarpımında z·y·x.</summary>
    private static double[,] Rpy(double roll, double pitch, double yaw)
    {
        double cosRoll = Math.Cos(roll);
        double sinRoll = Math.Sin(roll);
        double cosPitch = Math.Cos(pitch);
        double sinPitch = Math.Sin(pitch);
        double cosYaw = Math.Cos(yaw);
        double sinYaw = Math.Sin(yaw);

        // This is Rz(yaw)·Ry(pitch)·Rx(roll), rotations about fixed axes. Changing the product
        // order changes every origin frame.
        return new[,]
        {
            { cosYaw * cosPitch, cosYaw * sinPitch * sinRoll - sinYaw * cosRoll, cosYaw * sinPitch * cosRoll + sinYaw * sinRoll },
            { sinYaw * cosPitch, sinYaw * sinPitch * sinRoll + cosYaw * cosRoll, sinYaw * sinPitch * cosRoll - cosYaw * sinRoll },
            { -sinPitch, cosPitch * sinRoll, cosPitch * cosRoll },
        };
    }

    private static double[,] Identity()
    {
        return new[,]
        {
            { 1.0, 0.0, 0.0, 0.0 },
            { 0.0, 1.0, 0.0, 0.0 },
            { 0.0, 0.0, 1.0, 0.0 },
            { 0.0, 0.0, 0.0, 1.0 },
        };
    }

    private static double[,] Transform(double[,] rotation, double x, double y, double z)
    {
        // Starting from Identity keeps the bottom row at 0 0 0 1.
        double[,] transform = Identity();
        for (int row = 0; row < 3; row++)
        {
            for (int column = 0; column < 3; column++)
            {
                transform[row, column] = rotation[row, column];
            }
        }

        transform[0, 3] = x;
        transform[1, 3] = y;
        transform[2, 3] = z;
        return transform;
    }

    /// <summary>
    /// Computes a·b. The right operand is expressed in the frame that a already reached.
    /// </summary>
    private static double[,] Multiply(double[,] a, double[,] b)
    {
        var result = new double[4, 4];
        for (int row = 0; row < 4; row++)
        {
            for (int column = 0; column < 4; column++)
            {
                double value = 0.0;
                for (int inner = 0; inner < 4; inner++)
                {
                    value += a[row, inner] * b[inner, column];
                }
                result[row, column] = value;
            }
        }

        return result;
    }

    /// <summary>Bilek eklemlerinin başlangıç indeksi.</summary>
    public const int WristStartIndex = 4;
}
