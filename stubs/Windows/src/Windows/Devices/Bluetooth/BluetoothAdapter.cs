// Stands in for Windows.Devices.Bluetooth.BluetoothAdapter of the Windows SDK projection. The
// stand-in host has no Bluetooth adapter: GetDefaultAsync gives null, as on a PC without one; while
// the GoPro stand-in's setting is set (GoProStandInDevice), it has an LE adapter whose radio is on.
using Windows.Devices.Radios;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth;

public sealed class BluetoothAdapter
{
    private BluetoothAdapter()
    {
    }

    public bool IsLowEnergySupported => true;

    public bool IsCentralRoleSupported => true;

    public static IAsyncOperation<BluetoothAdapter?> GetDefaultAsync() =>
        TaskAsyncOperation<BluetoothAdapter?>.FromResult(GoProStandInDevice.Current is null ? null : new BluetoothAdapter());

    public IAsyncOperation<Radio?> GetRadioAsync() => TaskAsyncOperation<Radio?>.FromResult(new Radio(RadioKind.Bluetooth, RadioState.On));
}
