// Stands in for Windows.Devices.Enumeration.DevicePairingKinds of the Windows SDK projection.
namespace Windows.Devices.Enumeration;

[Flags]
public enum DevicePairingKinds : uint
{
    None = 0,
    ConfirmOnly = 1,
    DisplayPin = 2,
    ProvidePin = 4,
    ConfirmPinMatch = 8,
    ProvidePasswordCredential = 16,
    ProvideAddress = 32,
}
