namespace GalriVio.RoboticsLibrary.Core.Constants;

/// <summary>
/// Setting keys of the robotics feature.
/// </summary>
public static class RoboticsSettingsKeys
{
}
