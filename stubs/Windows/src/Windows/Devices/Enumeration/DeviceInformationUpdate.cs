// Stands in for Windows.Devices.Enumeration.DeviceInformationUpdate of the Windows SDK projection: what changed about a device a watcher reports.
namespace Windows.Devices.Enumeration;

public sealed class DeviceInformationUpdate
{
    internal DeviceInformationUpdate(string id, IReadOnlyDictionary<string, object> properties)
    {
        Id = id;
        Properties = properties;
    }

    public string Id { get; }

    public IReadOnlyDictionary<string, object> Properties { get; }
}
