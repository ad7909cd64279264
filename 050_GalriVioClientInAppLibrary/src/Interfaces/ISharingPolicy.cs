namespace GalriVio.Client.InAppLibrary.Interfaces;

/// <summary>
/// Config-driven kiosk sharing behavior.
/// </summary>
public interface ISharingPolicy
{
    /// <summary>
    /// These are get-only; this interface gives no way to change them.
    /// </summary>
    bool IsKioskStationMode { get; }

    bool PrinterEnabledByDefault { get; }
}
