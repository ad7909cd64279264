// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceServicesResult of the
// Windows SDK projection: the services of a device.
namespace Windows.Devices.Bluetooth.GenericAttributeProfile;

public sealed class GattDeviceServicesResult
{
    internal GattDeviceServicesResult(GattCommunicationStatus status) => Status = status;

    public GattCommunicationStatus Status { get; }

    public IReadOnlyList<GattDeviceService> Services { get; } = Array.Empty<GattDeviceService>();
}
