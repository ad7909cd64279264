// Stands in for Windows.Devices.Enumeration.DeviceInformationCollection of the Windows SDK
// projection: the devices a lookup found.
using System.Collections;

namespace Windows.Devices.Enumeration;

public sealed class DeviceInformationCollection : IReadOnlyList<DeviceInformation>
{
    private readonly IReadOnlyList<DeviceInformation> _items;

    internal DeviceInformationCollection(IReadOnlyList<DeviceInformation> items) => _items = items;

    public int Count => _items.Count;

    public DeviceInformation this[int index] => _items[index];

    public IEnumerator<DeviceInformation> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
