namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Bir hareketin ilerleme olayı.
/// </summary>
public sealed class MovementProgressEventArgs : EventArgs
{
    /// <summary>
    /// distanceDeg is optional and stays null when no distance is known.
    /// </summary>
    public MovementProgressEventArgs(string movementId, MovementProgressKind kind, int pointIndex, DateTime timestampUtc, double elapsedSeconds, double? distanceDeg = null)
    {
        MovementId = movementId;
        Kind = kind;
        PointIndex = pointIndex;
        TimestampUtc = timestampUtc;
        ElapsedSeconds = elapsedSeconds;
        DistanceDeg = distanceDeg;
    }

    /// <summary>Hareketin kimliği.</summary>
    public string MovementId { get; }
    public MovementProgressKind Kind { get; }
    /// <summary>İlgili waypoint'in indisi (0'dan başlar).</summary>
    public int PointIndex { get; }
    /// <summary>Olayın meydana geldiği anın UTC zamanı.</summary>
    public DateTime TimestampUtc { get; }
    /// <summary>Hareketin başlangıcından bu yana geçen süre (saniye).</summary>
    public double ElapsedSeconds { get; }
    /// <summary><see cref="MovementProgressKind.PointReached"/> olaylarında waypoint joint
    /// vektörüyle gerçek konum arasındaki mesafe (derece); bilinmiyorsa null.</summary>
    public double? DistanceDeg { get; }

    public override string ToString()
    {
        // The point number is shown 1-based. A null DistanceDeg prints as empty parentheses.
        return Kind == MovementProgressKind.PointReached
            ? $"{MovementId} nokta {PointIndex + 1}: {ElapsedSeconds:F3} sn ({DistanceDeg:F1}°)"
            : $"{MovementId} {Kind}: {ElapsedSeconds:F3} sn";
    }
}
