// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs of the
// Windows SDK projection: a notified characteristic value.
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile;

public sealed class GattValueChangedEventArgs
{
    private GattValueChangedEventArgs()
    {
    }

    public IBuffer CharacteristicValue { get; } = null!;
}
