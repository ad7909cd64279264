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
    /// <summary>Hareket başlatıldığında (komut gönderilmeden önce) raporlanır.</summary>
    Started,
    /// <summary>Geri beslemede robotun gerçekten hareket ettiği görüldüğünde raporlanır.</summary>
    MotionStarted,
    /// <summary>Hareket hatayla sona erdiğinde raporlanır.</summary>
    Failed,
}
