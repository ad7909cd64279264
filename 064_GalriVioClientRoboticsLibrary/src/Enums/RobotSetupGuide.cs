namespace GalriVio.Client.RoboticsLibrary.Enums;

/// <summary>
/// Seçilen robot için gösterilecek fiziksel kurulum ve izin rehberi.
/// </summary>
public enum RobotSetupGuide
{
    /// <summary>
    /// Chosen through RoboticsRobotDescriptor.SetupGuide. Each value selects one physical setup
    /// guide.
    /// </summary>
    Dobot,
    KukaIiwa,
    FairinoFR5,
    None,
}
