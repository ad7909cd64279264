using GalriVio.Client.CaptureLibrary.GoProLibrary.Models;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// The GoPro provider's connection side: Bluetooth scan, Wi-Fi retry and the connection state
/// shown on the camera settings page.
/// </summary>
public interface IGoProConnectionService
{
    event EventHandler<GoProConnectionInfo> ConnectionInfoChanged;

    event EventHandler<GoProConnectionState> ConnectionStateChanged;

    /// <summary>The last state fired; stays Connected while a background scan runs.</summary>
    GoProConnectionState CurrentConnectionState { get; }

    /// <summary>How many GoPros the last Bluetooth scan found.</summary>
    int LastScanCount { get; }

    /// <summary>True when the unique id belongs to a GoPro saved in the device table.</summary>
    bool IsKnownGoPro(string uniqueId);

    /// <summary>False asks the user before scanning; true scans without a dialog.</summary>
    Task ScanBluetoothAsync(bool forceScan = false);

    Task RetryWifiAsync();

    IReadOnlyList<string> GetRecentLogs(int count);
}
