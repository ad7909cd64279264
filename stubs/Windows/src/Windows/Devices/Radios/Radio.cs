// Stands in for Windows.Devices.Radios.Radio of the Windows SDK projection. The stand-in host has no
// radios (no Wi-Fi, no Bluetooth): GetRadiosAsync finds none, except while the GoPro stand-in's
// setting is set (GoProStandInDevice): then a Bluetooth and a Wi-Fi radio, both on. Access itself is
// not restricted (no privacy settings), so RequestAccessAsync reports Allowed.
using Windows.Devices.Bluetooth;
using Windows.Foundation;

namespace Windows.Devices.Radios;

public sealed class Radio
{
    internal Radio(RadioKind kind, RadioState state)
    {
        Kind = kind;
        State = state;
    }

    public RadioKind Kind { get; }

    public RadioState State { get; }

    public static IAsyncOperation<RadioAccessStatus> RequestAccessAsync() =>
        TaskAsyncOperation<RadioAccessStatus>.FromResult(RadioAccessStatus.Allowed);

    public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync() =>
        TaskAsyncOperation<IReadOnlyList<Radio>>.FromResult(GoProStandInDevice.Current is null
            ? Array.Empty<Radio>()
            : new[] { new Radio(RadioKind.Bluetooth, RadioState.On), new Radio(RadioKind.WiFi, RadioState.On) });
}
