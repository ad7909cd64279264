using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;

/// <summary>
/// FAIRINO FR5 için yerel ileri kinematik, eklem ve hız sınırları. Standart DH (mm / rad):
/// d1 = 152, a2 = −425, a3 = −395, d4 = 102, d5 = 102, d6 = 100; α1 = α4 = π/2, α5 = −π/2.
/// Sonuç flanş çerçevesidir (tabana göre, mm).
/// </summary>
public static class Fr5Kinematics
{
    private static readonly double[] A = [0.0, -425.0, -395.0, 0.0, 0.0, 0.0];
    private static readonly double[] D = [152.0, 0.0, 0.0, 102.0, 102.0, 100.0];
    private static readonly double[] Alpha = [Math.PI / 2, 0.0, 0.0, Math.PI / 2, -Math.PI / 2, 0.0];

    /// <summary>Eklem limitleri (deg).</summary>
    public static readonly double[][] JointLimitsDeg =
    [
        [-175.0, 175.0], // J1
        [-265.0, 85.0],  // J2
        [-160.0, 160.0], // J3
        [-265.0, 85.0],  // J4
        [-175.0, 175.0], // J5
        [-175.0, 175.0], // J6
    ];

    /// <summary>Eklem hızı 180°/s, takım hızı 1 m/s, ServoJ periyodu 8 ms.</summary>
    public static readonly TrajectoryLimits Limits = new(
        maxJointSpeedDegPerS: 180.0,
        maxTcpSpeedMmPerS: 1000.0,
        samplePeriodS: 0.008);

    /// <summary>FR5 profili: bilek J4-J6 (indeks 3).</summary>
    public static readonly RobotKinematicsProfile Profile =
        new("Fairino FR5", Forward, JointLimitsDeg, Limits, wristStartIndex: 3, minWristSingularityMarginDeg: 15.0);

    /// <summary>Eklem açılarından (derece, en az 6) flanş pozu.</summary>
    public static CartesianPose Forward(double[] jointsDeg)
    {
        if (jointsDeg is null || jointsDeg.Length < 6)
        {
            throw new ArgumentException("FR5 için 6 eklem gerekir.", nameof(jointsDeg));
        }

        var t = HomogeneousTransformationMatrix.Identity;
        for (int i = 0; i < 6; i++)
        {
            t *= Link(jointsDeg[i] * Math.PI / 180.0, D[i], A[i], Alpha[i]);
        }

        var r = t.Rotation;
        var p = t.Translation;
        return new CartesianPose(new[] { p.X, p.Y, p.Z }, new[,]
        {
            { r.R11, r.R12, r.R13 },
            { r.R21, r.R22, r.R23 },
            { r.R31, r.R32, r.R33 },
        });
    }

    /// <summary>Aynı hesabı tamamlanmış bir görev olarak döner.</summary>
    public static Task<CartesianPose> ForwardAsync(double[] jointsDeg, CancellationToken cancellationToken)
        => Task.FromResult(Forward(jointsDeg));

    /// <summary>Standart DH bağı: Rz(θ)·Tz(d)·Tx(a)·Rx(α).</summary>
    private static HomogeneousTransformationMatrix Link(double theta, double d, double a, double alpha)
    {
        double ct = Math.Cos(theta), st = Math.Sin(theta);
        double ca = Math.Cos(alpha), sa = Math.Sin(alpha);
        return new(
            ct, -st * ca, st * sa, a * ct,
            st, ct * ca, -ct * sa, a * st,
            0.0, sa, ca, d,
            0.0, 0.0, 0.0, 1.0);
    }
}
