// Stands in for Windows.Devices.Bluetooth.BluetoothAdapter of the Windows SDK projection. The
// stand-in host has no Bluetooth adapter: GetDefaultAsync gives null, as on a PC without one.
using Windows.Devices.Radios;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth;

public sealed class BluetoothAdapter
{
    private BluetoothAdapter()
    {
    }

    public bool IsLowEnergySupported => false;

    public bool IsCentralRoleSupported => false;

    public static IAsyncOperation<BluetoothAdapter?> GetDefaultAsync() =>
        TaskAsyncOperation<BluetoothAdapter?>.FromResult(null);

    public IAsyncOperation<Radio?> GetRadioAsync() => TaskAsyncOperation<Radio?>.FromResult(null);
}
