/*
 * Holds what is known about one GoPro camera: its name, id, WiFi credentials, and the BLE and WiFi
 * link flags that callers set.
 */
namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Models;

/// <summary>
/// Represents a discovered GoPro device.
/// </summary>
public class GoProDevice
{
    public string? DeviceName { get; set; }
    public string? DeviceId { get; set; }
    public string? WifiSsid { get; set; }
    public string? WifiPassword { get; set; }

    /// <summary>
    /// True only when both flags are set, so a BLE link alone still reads as not connected.
    /// </summary>
    public bool IsConnected => IsBleConnected && IsWifiConnected;
    
    public bool IsBleConnected { get; set; }
    public bool IsWifiConnected { get; set; }
    
    public override string ToString()
    {
        return $"GoPro Device: {DeviceName} | BLE Connected: {IsBleConnected} | WiFi Connected: {IsWifiConnected} | SSID: {WifiSsid}";
    }
}
