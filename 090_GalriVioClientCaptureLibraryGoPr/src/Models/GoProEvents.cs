/*
 * Defines the event payloads raised as a GoPro moves through discovery, pairing, BLE and WiFi
 * connection, media download and readiness. Each class derives from EventArgs, takes its values in
 * its constructor and exposes them only through get-only properties, so a handler cannot change
 * what the raiser sent. No constructor checks its arguments, so null or empty strings pass through
 * unchanged.
 */
using System;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Models;

/// <summary>Bulunan GoPro cihazı event'i</summary>
public class GoProFoundEventArgs : EventArgs
{
    public string DeviceName { get; }
    public string DeviceId { get; }
    
    /// <summary>
    /// The name and id are stored exactly as given; the scanner passes the DeviceWatcher name and
    /// id, and it uses that same id to skip repeats.
    /// </summary>
    public GoProFoundEventArgs(string name, string id)
    {
        DeviceName = name;
        DeviceId = id;
    }
}

/// <summary>Kamera eşleştirildi event'i</summary>
public class GoProPairedEventArgs : EventArgs
{
    public string DeviceName { get; }
    public string DeviceId { get; }
    
    /// <summary>
    /// This has the same shape as the found payload but is a separate type, so handlers can tell a
    /// pairing apart from a discovery.
    /// </summary>
    public GoProPairedEventArgs(string name, string id)
    {
        DeviceName = name;
        DeviceId = id;
    }
}

/// <summary>BLE bağlandı event'i</summary>
public class GoProBleConnectedEventArgs : EventArgs
{
    public string DeviceName { get; }
    
    public GoProBleConnectedEventArgs(string name)
    {
        DeviceName = name;
    }
}

/// <summary>BLE bağlantısı kesildi event'i</summary>
public class GoProBleDisconnectedEventArgs : EventArgs
{
    public string DeviceName { get; }
    
    public GoProBleDisconnectedEventArgs(string name)
    {
        DeviceName = name;
    }
}

/// <summary>WiFi ağı bulundu event'i</summary>
public class GoProWifiFoundEventArgs : EventArgs
{
    public string Ssid { get; }
    
    public GoProWifiFoundEventArgs(string ssid)
    {
        Ssid = ssid;
    }
}

/// <summary>WiFi'ye bağlanılındı event'i</summary>
public class GoProWifiConnectedEventArgs : EventArgs
{
    public string Ssid { get; }
    public bool AutoConnected { get; }
    
    /// <summary>
    /// The flag is stored next to the SSID exactly as passed; its meaning is set by whoever raises
    /// the event.
    /// </summary>
    public GoProWifiConnectedEventArgs(string ssid, bool autoConnected)
    {
        Ssid = ssid;
        AutoConnected = autoConnected;
    }
}

/// <summary>Medya indirildi event'i</summary>
public class MediaDownloadedEventArgs : EventArgs
{
    public string LocalPath { get; }
    public string FileName { get; }
    
    /// <summary>
    /// Path and file name are kept as two separate values; the constructor neither joins nor checks
    /// them, so callers must not assume the path already ends in the name.
    /// </summary>
    public MediaDownloadedEventArgs(string path, string file)
    {
        LocalPath = path;
        FileName = file;
    }
}

/// <summary>Medya indirme hatası event'i</summary>
public class MediaDownloadFailedEventArgs : EventArgs
{
    public string Reason { get; }
    
    public MediaDownloadFailedEventArgs(string reason)
    {
        Reason = reason;
    }
}

/// <summary>GoPro hazır event'i (BLE + WiFi bağlı)</summary>
public class GoProReadyEventArgs : EventArgs
{
    public string DeviceName { get; }
    public string WifiSsid { get; }
    
    /// <summary>
    /// This carries both the device name and the SSID, so one handler has what it needs once both
    /// links are up.
    /// </summary>
    public GoProReadyEventArgs(string name, string ssid)
    {
        DeviceName = name;
        WifiSsid = ssid;
    }
}
