// Stands in for Windows.Devices.Enumeration.DeviceUnpairingResult of the Windows SDK projection: the outcome of an unpairing.
namespace Windows.Devices.Enumeration;

public sealed class DeviceUnpairingResult
{
    internal DeviceUnpairingResult(DeviceUnpairingResultStatus status) => Status = status;

    public DeviceUnpairingResultStatus Status { get; }
}
