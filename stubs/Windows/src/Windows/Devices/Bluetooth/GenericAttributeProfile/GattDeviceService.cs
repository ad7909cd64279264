// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService of the Windows
// SDK projection. The stand-in host has no Bluetooth LE devices, so no service is ever handed out.
using Windows.Foundation;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile;

public sealed class GattDeviceService
{
    private GattDeviceService()
    {
    }

    public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync() =>
        TaskAsyncOperation<GattCharacteristicsResult>.FromResult(new GattCharacteristicsResult(GattCommunicationStatus.Unreachable));
}
