// Stands in for BaseCameraDevice.ICameraDevice of the camera vendors' device library: a connected camera,
// its settings and its live view (the members the code calls).
using BaseCameraDevice.Classes;

namespace BaseCameraDevice;

public interface ICameraDevice
{
    string DeviceName { get; }

    string DisplayName { get; }

    string Manufacturer { get; }

    string SerialNumber { get; }

    bool IsConnected { get; }

    /// <summary>Battery level in percent; 0 when unknown.</summary>
    int Battery { get; }

    PropertyValue<long> Mode { get; }

    PropertyValue<long> IsoNumber { get; }

    PropertyValue<long> ShutterSpeed { get; }

    PropertyValue<long> FNumber { get; }

    PropertyValue<long> WhiteBalance { get; }

    PropertyValue<long> ExposureCompensation { get; }

    PropertyValue<long> FocusMode { get; }

    PropertyValue<long> CompressionSetting { get; }

    PropertyValue<long> ExposureMeteringMode { get; }

    IList<PropertyValue<long>> AdvancedProperties { get; }

    event PhotoCapturedEventHandler PhotoCaptured;

    void StartLiveView();

    void StopLiveView();

    /// <summary>The current live-view frame as JPEG bytes; null when none is ready.</summary>
    byte[]? GetLiveViewImage();

    /// <summary>Releases the shutter; the picture arrives through PhotoCaptured.</summary>
    void CapturePhoto();

    void StartRecordMovie();

    /// <summary>Stops recording; the movie arrives through PhotoCaptured.</summary>
    void StopRecordMovie();

    /// <summary>Copies the file the camera announced (its handle) to the path on this computer.</summary>
    void TransferFile(object? handle, string path);
}
