// Stands in for Windows.Devices.Enumeration.DeviceInformationPairing of the Windows SDK projection:
// a device's pairing state. No device of the stand-in host pairs: none is paired or can pair.
using Windows.Foundation;

namespace Windows.Devices.Enumeration;

public sealed class DeviceInformationPairing
{
    internal DeviceInformationPairing()
    {
    }

    public bool IsPaired => false;

    public bool CanPair => false;

    public DevicePairingProtectionLevel ProtectionLevel => DevicePairingProtectionLevel.None;

    public DeviceInformationCustomPairing Custom { get; } = new();

    public IAsyncOperation<DeviceUnpairingResult> UnpairAsync() =>
        TaskAsyncOperation<DeviceUnpairingResult>.FromResult(new DeviceUnpairingResult(DeviceUnpairingResultStatus.AlreadyUnpaired));
}
