// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristicsResult of the
// Windows SDK projection: the characteristics of a service.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile;

public sealed class GattCharacteristicsResult
{
    internal GattCharacteristicsResult(GattCommunicationStatus status) => Status = status;

    public GattCommunicationStatus Status { get; }

    public IReadOnlyList<GattCharacteristic> Characteristics { get; } = Array.Empty<GattCharacteristic>();
}
