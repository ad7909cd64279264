/*
 * Wraps one joint angle reading together with its outcome. The private constructor forces callers
 * through six factory methods, one per JointReadStatus value. Only Ok and Stale set the angles,
 * sample time and age. Each status has a fixed message, except Stale, which builds its message
 * from the age and NotSupported and Error, which take one from the caller. ToString prints status
 * and message when no angles are held; otherwise it prints the angles and the age.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Anlık eklem açıları okumasının sonucu: açılar, örnek zamanı, yaşı ve durum.
/// </summary>
public sealed class JointReadResult
{
    private JointReadResult(JointReadStatus status, double[]? joints, DateTime? sampledAtUtc, TimeSpan? age, string message)
    {
        Status = status;
        Joints = joints;
        SampledAtUtc = sampledAtUtc;
        Age = age;
        Message = message;
    }

    public JointReadStatus Status { get; }
    /// <summary>Eklem açıları (derece); yalnız Ok ve Stale okumalarında dolu.</summary>
    public double[]? Joints { get; }
    public DateTime? SampledAtUtc { get; }
    /// <summary>Okumanın yaşı; yalnız Ok ve Stale okumalarında dolu.</summary>
    public TimeSpan? Age { get; }
    public string Message { get; }
    /// <summary>Yalnız taze okuma başarılı sayılır.</summary>
    public bool IsOk => Status == JointReadStatus.Ok && Joints is not null;

    public static JointReadResult Ok(double[] joints, DateTime sampledAtUtc, TimeSpan age)
        => new(JointReadStatus.Ok, joints, sampledAtUtc, age, "Tamam.");

    public static JointReadResult Stale(double[] joints, DateTime sampledAtUtc, TimeSpan age)
        => new(JointReadStatus.Stale, joints, sampledAtUtc, age, $"Okuma {age.TotalMilliseconds:F0} ms eski.");

    public static JointReadResult NotConnected()
        => new(JointReadStatus.NotConnected, null, null, null, "Robot bağlı değil.");

    public static JointReadResult NoFeedbackYet()
        => new(JointReadStatus.NoFeedbackYet, null, null, null, "Robottan henüz geri besleme gelmedi.");

    public static JointReadResult NotSupported(string message)
        => new(JointReadStatus.NotSupported, null, null, null, message);

    public static JointReadResult Error(string message)
        => new(JointReadStatus.Error, null, null, null, message);

    public override string ToString()
        => Joints is null
            ? $"{Status}: {Message}"
            : $"{Status}: [{string.Join(", ", Joints.Select(j => j.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)))}] ({Age?.TotalMilliseconds:F0} ms)";
}
