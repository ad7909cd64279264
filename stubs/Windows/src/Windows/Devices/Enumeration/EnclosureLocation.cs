// Stands in for Windows.Devices.Enumeration.EnclosureLocation of the Windows SDK projection: where a device sits in the enclosure.
namespace Windows.Devices.Enumeration;

public sealed class EnclosureLocation
{
    internal EnclosureLocation(Panel panel) => Panel = panel;

    public Panel Panel { get; }
}
