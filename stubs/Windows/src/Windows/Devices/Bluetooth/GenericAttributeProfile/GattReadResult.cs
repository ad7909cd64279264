// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattReadResult of the Windows SDK
// projection: the outcome of reading a characteristic.
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile;

public sealed class GattReadResult
{
    internal GattReadResult(GattCommunicationStatus status) => Status = status;

    public GattCommunicationStatus Status { get; }

    public IBuffer? Value => null;
}
