// Stands in for Windows.System.Profile.SystemIdentification of the Windows SDK projection. The
// stand-in host has no Windows system id (no TPM or UEFI id source and no publisher), so, as on
// Windows when no source is available, the lookup gives null.
namespace Windows.System.Profile;

public static class SystemIdentification
{
    public static SystemIdentificationInfo? GetSystemIdForPublisher() => null;
}
