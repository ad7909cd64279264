/*
 * Stored GoPro camera record holding its name, id and Wi-Fi credentials, plus BLE and Wi-Fi link
 * flags and IDbEntityObject bookkeeping fields.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.Models.Entities;

public class GoProDeviceModel : IDbEntityObject
{
    public string DeviceName { get; set; }
    public string DeviceId { get; set; }
    public string WifiSsid { get; set; }
    public string WifiPassword { get; set; }

    /// <summary>
    /// Counts as connected only when both the BLE and the Wi-Fi links are up.
    /// </summary>
    public bool IsConnected => IsBleConnected && IsWifiConnected;
    public bool IsBleConnected { get; set; }
    public bool IsWifiConnected { get; set; }

    public override string ToString()
    {
        return $"GoPro Device: {DeviceName} | BLE Connected: {IsBleConnected} | WiFi Connected: {IsWifiConnected} | SSID: {WifiSsid}";
    }

    public int LocalId { get; set; }
    public DateTime GeneratedTime { get; set; }
    public DateTime UpdatedTime { get; set; }
    public bool Deleted { get; set; }
}
