namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Hareket ilerleme olayının türü.
/// </summary>
public enum MovementProgressKind
{
    /// <summary>Robot bir waypoint'e ulaştığında raporlanır.</summary>
    PointReached,
    /// <summary>Hareket durdurulduğunda raporlanır.</summary>
    MotionStopped,
    /// <summary>Hareket tamamlandığında raporlanır.</summary>
    Completed,
}
