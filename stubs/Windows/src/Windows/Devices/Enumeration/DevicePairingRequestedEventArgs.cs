// Stands in for Windows.Devices.Enumeration.DevicePairingRequestedEventArgs of the Windows SDK projection: a pairing's request for the app's answer.
namespace Windows.Devices.Enumeration;

public sealed class DevicePairingRequestedEventArgs
{
    internal DevicePairingRequestedEventArgs(DevicePairingKinds kind) => PairingKind = kind;

    public DevicePairingKinds PairingKind { get; }

    internal bool Accepted { get; private set; }

    public void Accept() => Accepted = true;
}
