// Stands in for Windows.Devices.Enumeration.DeviceInformationCustomPairing of the Windows SDK
// projection: pairing with the app's own answers. The stand-in host has no device that can pair,
// so pairing ends as NotReadyToPair and no request is raised.
using Windows.Foundation;

namespace Windows.Devices.Enumeration;

public sealed class DeviceInformationCustomPairing
{
    internal DeviceInformationCustomPairing()
    {
    }

    public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs>? PairingRequested;

    public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported, DevicePairingProtectionLevel minProtectionLevel) =>
        TaskAsyncOperation<DevicePairingResult>.FromResult(new DevicePairingResult(DevicePairingResultStatus.NotReadyToPair));
}
