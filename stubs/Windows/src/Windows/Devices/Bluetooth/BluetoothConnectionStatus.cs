// Stands in for Windows.Devices.Bluetooth.BluetoothConnectionStatus of the Windows SDK projection.
namespace Windows.Devices.Bluetooth;

public enum BluetoothConnectionStatus
{
    Disconnected = 0,
    Connected = 1,
}
