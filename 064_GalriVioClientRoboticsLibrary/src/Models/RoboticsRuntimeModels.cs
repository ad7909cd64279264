namespace GalriVio.Client.RoboticsLibrary.Models;

using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Enums;

/// <summary>
/// Kullanıcı arayüzünde gösterilen robot tipi ve bağlantı sihirbazı bilgisi.
/// </summary>
public sealed class RoboticsRobotDescriptor
{
    /// <summary>
    /// Stores every argument exactly as given, without null or format checks. The descriptor cannot
    /// change after it is built.
    /// </summary>
    public RoboticsRobotDescriptor(
        string displayName,
        string value,
        string iconName,
        string defaultIpAddress,
        RobotSetupGuide setupGuide,
        RoboticsRobotCapabilities capabilities,
        bool driverAvailable)
    {
        DisplayName = displayName;
        Value = value;
        IconName = iconName;
        DefaultIpAddress = defaultIpAddress;
        SetupGuide = setupGuide;
        Capabilities = capabilities;
        DriverAvailable = driverAvailable;
    }

    public string DisplayName { get; }
    public string Value { get; }
    public string IconName { get; }
    /// <summary>
    /// Kept as a plain string and never parsed here, so a malformed address is only noticed where
    /// it is used.
    /// </summary>
    public string DefaultIpAddress { get; }
    public RobotSetupGuide SetupGuide { get; }
    /// <summary>
    /// Robots constructed without an EditableMotion value get true, because the record parameter
    /// has that default.
    /// </summary>
    public RoboticsRobotCapabilities Capabilities { get; }
    public bool DriverAvailable { get; }
}

/// <summary>
/// Panel arayüzüne gösterilecek robot yetenekleri. Klasik Glambot hareketleri ile
/// Movement tabloları farklı özellik setlerine sahip olduğu için ayrı tutulur.
/// </summary>
public sealed record RoboticsRobotCapabilities(
    bool JointSequences,
    bool Poses,
    bool Discovery,
    bool EditableMotion = true);

/// <summary>
/// Ağ taraması sonucunda bulunan robot bilgisi.
/// </summary>
public sealed record RoboticsDiscoveredRobot(string IpAddress, string Model);

/// <summary>
/// Robot bağlantısı, aktarım zaman aşımı veya motor alarmı gibi panelde
/// gösterilmesi gereken son robot hatası.
/// </summary>
public sealed record RoboticsRobotFault(
    RobotFaultKind Kind,
    int ErrorId,
    string Command,
    string Message);
