/*
 * Describes one physical capture device: its identifiers, name, maker, position and camera kind.
 * The only constructor requires all six values and stores them as given, without checks.
 */
namespace GalriVio.CaptureLibrary.Core.Models;

public class CaptureDeviceInfo
{
    public string UniqueId { get; set; }
    public string ModelId { get; set; }
    public string Name { get; set; }
    public string Manufacturer { get; set; }
    public CameraPosition Position { get; set; }
    public CameraType DeviceType { get; set; }
    public CaptureDeviceInfo(string uniqueId, string modelId, string name, string manufacturer, CameraPosition position, CameraType deviceType)
    {
        UniqueId = uniqueId;
        ModelId = modelId;
        Name = name;
        Manufacturer = manufacturer;
        Position = position;
        DeviceType = deviceType;
    }
}
