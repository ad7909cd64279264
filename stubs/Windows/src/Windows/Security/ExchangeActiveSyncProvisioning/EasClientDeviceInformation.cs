// Stands in for Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation of the
// Windows SDK projection. The stand-in host has no Exchange ActiveSync device id, so Id is
// Guid.Empty (no id).
namespace Windows.Security.ExchangeActiveSyncProvisioning;

public sealed class EasClientDeviceInformation
{
    public Guid Id => Guid.Empty;
}
