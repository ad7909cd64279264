// Stands in for Windows.Devices.Enumeration.DevicePairingResult of the Windows SDK projection: the outcome of a pairing.
namespace Windows.Devices.Enumeration;

public sealed class DevicePairingResult
{
    internal DevicePairingResult(DevicePairingResultStatus status) => Status = status;

    public DevicePairingResultStatus Status { get; }
}
