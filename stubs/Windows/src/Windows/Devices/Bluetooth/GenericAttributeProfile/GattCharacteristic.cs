// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic of the Windows
// SDK projection. The stand-in host has no Bluetooth LE devices, so no characteristic is ever
// handed out; every exchange reports the device unreachable.
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile;

public sealed class GattCharacteristic
{
    private GattCharacteristic()
    {
    }

    public Guid Uuid { get; }

    public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs>? ValueChanged;

    public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(
        GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue) =>
        TaskAsyncOperation<GattCommunicationStatus>.FromResult(GattCommunicationStatus.Unreachable);

    public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value) =>
        TaskAsyncOperation<GattCommunicationStatus>.FromResult(GattCommunicationStatus.Unreachable);

    public IAsyncOperation<GattReadResult> ReadValueAsync() =>
        TaskAsyncOperation<GattReadResult>.FromResult(new GattReadResult(GattCommunicationStatus.Unreachable));
}
