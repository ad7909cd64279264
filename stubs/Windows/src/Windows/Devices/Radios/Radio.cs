// Stands in for Windows.Devices.Radios.Radio of the Windows SDK projection. The stand-in host has no
// radios (no Wi-Fi, no Bluetooth): GetRadiosAsync finds none. Access itself is not restricted (no
// privacy settings), so RequestAccessAsync reports Allowed.
using Windows.Foundation;

namespace Windows.Devices.Radios;

public sealed class Radio
{
    private Radio()
    {
    }

    public RadioKind Kind { get; }

    public RadioState State { get; }

    public static IAsyncOperation<RadioAccessStatus> RequestAccessAsync() =>
        TaskAsyncOperation<RadioAccessStatus>.FromResult(RadioAccessStatus.Allowed);

    public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync() =>
        TaskAsyncOperation<IReadOnlyList<Radio>>.FromResult(Array.Empty<Radio>());
}
