namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Why reading the robot's current pose as a waypoint failed.
/// </summary>
public enum PointCaptureFailure
{
    /// <summary>Nokta yakalandı.</summary>
    None,
    /// <summary>Robot bağlı değil.</summary>
    NotConnected,
    /// <summary>Robot/kontrolcü hata (alarm) durumunda.</summary>
    Fault,
    /// <summary>Eklem okuması taze değil.</summary>
    Stale,
    /// <summary>Robot hâlâ hareket ediyor.</summary>
    Moving,
}
