using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;

/// <summary>
/// Dobot Nova 5 için yerel ileri kinematik, eklem ve hız sınırları. DH değerleri sürücünün
/// <see cref="DobotNova5.JointsNova"/> zinciridir; poz, flanşa eklenen 250 mm takım (kamera)
/// ofsetiyle tabana göre mm olarak verilir (sürücünün zamanlı planlamada kullandığı poz).
/// </summary>
public static class Nova5Kinematics
{
    /// <summary>Flanştan takım noktasına Z boyunca (mm).</summary>
    public const double ToolOffsetMm = 250.0;

    /// <summary>Eklem limitleri (deg).</summary>
    public static readonly double[][] JointLimitsDeg =
    [
        [-360.0, 360.0], // J1
        [-180.0, 180.0], // J2
        [-160.0, 160.0], // J3
        [-360.0, 360.0], // J4
        [-360.0, 360.0], // J5
        [-360.0, 360.0], // J6
    ];

    /// <summary>Eklem hızı 180°/s, takım hızı 1 m/s, ServoJ periyodu 8 ms.</summary>
    public static readonly TrajectoryLimits Limits = new(
        maxJointSpeedDegPerS: 180.0,
        maxTcpSpeedMmPerS: 1000.0,
        samplePeriodS: 0.008);

    /// <summary>Nova 5 profili: bilek J4-J6 (indeks 3).</summary>
    public static readonly RobotKinematicsProfile Profile =
        new("Dobot Nova 5", Forward, JointLimitsDeg, Limits, wristStartIndex: 3, minWristSingularityMarginDeg: 15.0);

    /// <summary>Eklem açılarından (derece, en az 6) takım pozu.</summary>
    public static CartesianPose Forward(double[] jointsDeg)
    {
        if (jointsDeg is null || jointsDeg.Length < 6)
        {
            throw new ArgumentException("Nova 5 için 6 eklem gerekir.", nameof(jointsDeg));
        }

        Joint[] chain = DobotNova5.JointsNova;
        double[,] t = Identity();
        for (int i = 0; i < 6; i++)
        {
            DhParameters dh = chain[i].Dh;
            // Standard DH, lengths turned from metres into millimetres.
            double th = dh.Theta + jointsDeg[i] * Math.PI / 180.0;
            double ct = Math.Cos(th), st = Math.Sin(th);
            double ca = Math.Cos(dh.Alpha), sa = Math.Sin(dh.Alpha);
            double a = dh.A * 1000.0, d = dh.D * 1000.0;
            t = Multiply(t, new[,]
            {
                { ct, -st * ca, st * sa, a * ct },
                { st, ct * ca, -ct * sa, a * st },
                { 0.0, sa, ca, d },
                { 0.0, 0.0, 0.0, 1.0 },
            });
        }
        t = Multiply(t, new[,]
        {
            { 1.0, 0.0, 0.0, 0.0 },
            { 0.0, 1.0, 0.0, 0.0 },
            { 0.0, 0.0, 1.0, ToolOffsetMm },
            { 0.0, 0.0, 0.0, 1.0 },
        });

        var rotation = new double[3, 3];
        for (int row = 0; row < 3; row++)
        {
            for (int column = 0; column < 3; column++)
            {
                rotation[row, column] = t[row, column];
            }
        }
        return new CartesianPose(new[] { t[0, 3], t[1, 3], t[2, 3] }, rotation);
    }

    /// <summary>Aynı hesabı tamamlanmış bir görev olarak döner.</summary>
    public static Task<CartesianPose> ForwardAsync(double[] jointsDeg, CancellationToken cancellationToken)
        => Task.FromResult(Forward(jointsDeg));

    private static double[,] Identity() => new[,]
    {
        { 1.0, 0.0, 0.0, 0.0 },
        { 0.0, 1.0, 0.0, 0.0 },
        { 0.0, 0.0, 1.0, 0.0 },
        { 0.0, 0.0, 0.0, 1.0 },
    };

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
}
