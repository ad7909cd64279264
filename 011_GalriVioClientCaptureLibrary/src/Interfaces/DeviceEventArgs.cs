/*
 * Event payload pairing a capture device with its connection state; the constructor sets both, and
 * both stay writable afterwards.
 */
using GalriVio.CaptureLibrary.Core.Models;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

public class DeviceEventArgs : EventArgs
{
    public DeviceEventArgs(CaptureDeviceInfo deviceInfo, bool isConnected)
    {
        DeviceInfo = deviceInfo;
        IsConnected = isConnected;
    }
    public CaptureDeviceInfo DeviceInfo { get; set; }
    public bool IsConnected { get; set; }
}
