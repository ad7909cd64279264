namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// What the <see cref="SerialManipulator"/> motion loop is doing.
/// </summary>
public enum RobotDriveMode
{
    /// <summary>Idle: the loop only resets joints that are beyond ±330°.</summary>
    None,
    /// <summary>A Cartesian move toward a target point with look-at is in progress.</summary>
    MovementCartesion,
}
