namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Kind of motion a joint performs.
/// </summary>
public enum JointType
{
    /// <summary>Revolute joint: the joint variable is the angle about the link's z axis.</summary>
    Rotative,
}
