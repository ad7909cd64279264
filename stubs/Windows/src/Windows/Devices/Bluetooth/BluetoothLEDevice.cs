// Stands in for Windows.Devices.Bluetooth.BluetoothLEDevice of the Windows SDK projection. The
// stand-in host has no Bluetooth LE devices: FromIdAsync gives null, as on Windows for a device
// that is not found, so no instance is ever made.
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth;

public sealed class BluetoothLEDevice : IDisposable
{
    private BluetoothLEDevice()
    {
    }

    public string DeviceId { get; } = string.Empty;

    public BluetoothConnectionStatus ConnectionStatus => BluetoothConnectionStatus.Disconnected;

    public DeviceInformation DeviceInformation { get; } = null!;

    public event TypedEventHandler<BluetoothLEDevice, object>? ConnectionStatusChanged;

    public static IAsyncOperation<BluetoothLEDevice?> FromIdAsync(string deviceId) =>
        TaskAsyncOperation<BluetoothLEDevice?>.FromResult(null);

    public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync() =>
        TaskAsyncOperation<GattDeviceServicesResult>.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Unreachable));

    public void Dispose()
    {
    }
}
