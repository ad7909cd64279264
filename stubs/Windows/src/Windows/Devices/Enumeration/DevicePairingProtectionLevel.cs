// Stands in for Windows.Devices.Enumeration.DevicePairingProtectionLevel of the Windows SDK projection.
namespace Windows.Devices.Enumeration;

public enum DevicePairingProtectionLevel
{
    Default = 0,
    None = 1,
    Encryption = 2,
    EncryptionAndAuthentication = 3,
}
