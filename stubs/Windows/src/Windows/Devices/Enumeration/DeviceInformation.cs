// Stands in for Windows.Devices.Enumeration.DeviceInformation of the Windows SDK projection: a
// device and the lookups that find devices.
//
// The stand-in host has no devices: every lookup finds none, with two exceptions. The environment
// variable STUB_WEBCAM_FOLDER, set to a folder of picture files on this machine (.jpg .jpeg .png
// .bmp .gif .webp), adds one video-capture device, the picture-folder webcam: it is listed for
// DeviceClass.VideoCapture and a MediaCapture opened on its Id delivers the pictures as frames
// (see Windows.Media.Capture.PictureFolderWebcam). The GoPro stand-in's setting adds its camera to
// Bluetooth LE scans (see Windows.Devices.Bluetooth.GoProStandInDevice).
using Windows.Devices.Bluetooth;
using Windows.Foundation;
using Windows.Media.Capture;

namespace Windows.Devices.Enumeration;

public sealed class DeviceInformation
{
    private readonly Dictionary<string, object> _properties;

    internal DeviceInformation(string id, string name, DeviceInformationKind kind, IDictionary<string, object>? properties = null)
    {
        Id = id;
        Name = name;
        Kind = kind;
        _properties = properties is null ? new() : new(properties);
    }

    public string Id { get; }

    public string Name { get; }

    public DeviceInformationKind Kind { get; }

    public IReadOnlyDictionary<string, object> Properties => _properties;

    /// <summary>Null: no device of this host reports where it sits in the enclosure.</summary>
    public EnclosureLocation? EnclosureLocation => null;

    public DeviceInformationPairing Pairing { get; } = new();

    public void Update(DeviceInformationUpdate updateInfo)
    {
        foreach (var p in updateInfo.Properties) _properties[p.Key] = p.Value;
    }

    public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(DeviceClass deviceClass) =>
        TaskAsyncOperation<DeviceInformationCollection>.FromResult(new DeviceInformationCollection(Present(deviceClass)));

    public static IAsyncOperation<DeviceInformation> CreateFromIdAsync(string deviceId) =>
        CreateFromIdAsync(deviceId, Array.Empty<string>());

    /// <summary>A device id this host does not know fails as on Windows ("Element not found").</summary>
    public static IAsyncOperation<DeviceInformation> CreateFromIdAsync(string deviceId, IEnumerable<string> additionalProperties)
    {
        DeviceInformation? found = Present(DeviceClass.All).FirstOrDefault(d => d.Id == deviceId);
        return found is not null
            ? TaskAsyncOperation<DeviceInformation>.FromResult(found)
            : TaskAsyncOperation<DeviceInformation>.Failed(new global::System.Runtime.InteropServices.COMException(
                "Element not found.", unchecked((int)0x80070490)));
    }

    public static DeviceWatcher CreateWatcher(DeviceClass deviceClass) => new(() => Present(deviceClass));

    /// <summary>
    /// AQS queries find nothing but the GoPro stand-in's camera, a Bluetooth LE association endpoint
    /// while its setting is set (GoProStandInDevice): this host has no other such devices.
    /// </summary>
    public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) =>
        new(() => kind == DeviceInformationKind.AssociationEndpoint && aqsFilter.Contains(BluetoothLeProtocolId, StringComparison.OrdinalIgnoreCase)
            && GoProStandInDevice.Current is { } goPro ? new[] { goPro } : Array.Empty<DeviceInformation>());

    /// <summary>The Bluetooth LE protocol of association endpoints (System.Devices.Aep.ProtocolId).</summary>
    private const string BluetoothLeProtocolId = "{bb7bb05e-5972-42b5-94fc-76eaa7084d49}";

    /// <summary>The devices present now of a class: the picture-folder webcam when it is set, else none.</summary>
    private static IReadOnlyList<DeviceInformation> Present(DeviceClass deviceClass)
    {
        if (deviceClass is DeviceClass.VideoCapture or DeviceClass.All && PictureFolderWebcam.Current is { } webcam)
            return new[] { webcam.Device };
        return Array.Empty<DeviceInformation>();
    }
}
