// Stands in for Windows.Devices.Enumeration.DevicePairingResultStatus of the Windows SDK projection.
namespace Windows.Devices.Enumeration;

public enum DevicePairingResultStatus
{
    Paired = 0,
    NotReadyToPair = 1,
    NotPaired = 2,
    AlreadyPaired = 3,
    Failed = 19,
}
