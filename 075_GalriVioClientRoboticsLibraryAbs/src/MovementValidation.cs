namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Kinds of problem a movement validation can report.
/// </summary>
public enum MovementIssueKind
{
    /// <summary>Joint limitleri dışında.</summary>
    JointLimit,
    /// <summary>Bilek tekilliğine yaklaşan konfigürasyon.</summary>
    WristConfigurationWarning,
    /// <summary>Bilek ekseninde ardışık noktalar arasında dal atlaması.</summary>
    WristBranchDiscontinuity,
    /// <summary>Ani ivme değişimi.</summary>
    AccelerationJump,
    /// <summary>Çarpışma.</summary>
    Collision,
    /// <summary>Hareketin noktası yok ya da bir noktanın eklem sayısı eksik.</summary>
    PointCount,
    /// <summary>Hareketin bakış (hedef) noktası yok.</summary>
    NoTarget,
    /// <summary>Kamera noktalar arasında hedeften sapıyor.</summary>
    AimDrift,
    /// <summary>Kamera hedefe bakamıyor.</summary>
    AimUnreachable,
    /// <summary>İstenen süreler hız sınırını aştığı için hareket uzatılacak.</summary>
    SpeedScaled,
    /// <summary>Kamera kişinin yüzüne çok yaklaşıyor.</summary>
    TooCloseToEye,
    /// <summary>Kamera ya da robot zemine çok yaklaşıyor.</summary>
    TooCloseToFloor,
    /// <summary>Kamera ya da robot kaideye çok yaklaşıyor.</summary>
    TooCloseToPedestal,
}

/// <summary>
/// Hareket doğrulamasında bulunan bir sorun. Uyarılar <see cref="IsError"/> = false ile işaretlenir.
/// </summary>
public sealed class MovementIssue
{
    /// <summary>
    /// pointIndex, jointIndex, value and limit stay null when the issue does not concern a
    /// particular point or joint.
    /// </summary>
    public MovementIssue(MovementIssueKind kind, bool isError, string message, int? PointIndex = null, int? JointIndex = null, double? Value = null, double? Limit = null)
    {
        Kind = kind;
        IsError = isError;
        Message = message;
        this.PointIndex = PointIndex;
        this.JointIndex = JointIndex;
        this.Value = Value;
        this.Limit = Limit;
    }

    public MovementIssueKind Kind { get; }
    /// <summary>
    /// Hata mı (true) yoksa uyarı mı (false); <see cref="MovementValidationResult.IsValid"/> yalnızca hataları dikkate alır.
    /// </summary>
    public bool IsError { get; }

    /// <summary>Waypoint dizisi içindeki ilgili noktanın indisi (0'dan başlar), yoksa null.</summary>
    public int? PointIndex { get; }
    /// <summary>İlgili joint indisi (0'dan başlar), yoksa null.</summary>
    public int? JointIndex { get; }
    /// <summary>İlgili noktada o jointin değeri.</summary>
    public double? Value { get; }
    /// <summary>İlgili limit değeri.</summary>
    public double? Limit { get; }

    /// <summary>İnsan okuyabilen açıklama.</summary>
    public string Message { get; }

    public override string ToString() => (IsError ? "HATA " : "uyarı ") + Message;
}

public sealed class MovementValidationResult
{
    public MovementValidationResult(IReadOnlyList<MovementIssue> issues, double? robotSeconds = null, double? outputVideoSeconds = null, double timeScale = 1)
    {
        // A null issue list becomes empty, so IsValid is then true.
        Issues = issues ?? Array.Empty<MovementIssue>();
        RobotSeconds = robotSeconds;
        OutputVideoSeconds = outputVideoSeconds;
        TimeScale = timeScale;
    }

    /// <summary>Hatalar (<see cref="MovementIssue.IsError"/> true olarak işaretli) ve uyarılar.</summary>
    public IReadOnlyList<MovementIssue> Issues { get; }

    /// <summary>
    /// Hiç hata yoksa true; uyarılar geçerliliği etkilemez.
    /// </summary>
    public bool IsValid => Issues.All(i => !i.IsError);

    /// <summary>
    /// Robotun hareketi tamamlama süresi (saniye), biliniyorsa.
    /// </summary>
    public double? RobotSeconds { get; }
    /// <summary>
    /// Çıkış videosunun süresi (saniye), biliniyorsa.
    /// </summary>
    public double? OutputVideoSeconds { get; }
    /// <summary>
    /// Sürelerin hesaplanmasında kullanılan zaman ölçeği.
    /// </summary>
    public double TimeScale { get; }

    /// <summary>
    /// Each issue appears through its own ToString, prefixed as an error or a warning.
    /// </summary>
    public override string ToString() => (IsValid ? "Geçerli" : "GEÇERSİZ")
        + (RobotSeconds.HasValue ? $", robot {RobotSeconds:F2} sn" : "")
        + (OutputVideoSeconds.HasValue ? $", video {OutputVideoSeconds:F2} sn" : "")
        + (Issues.Count > 0 ? ": " + string.Join("; ", Issues) : "");
}
