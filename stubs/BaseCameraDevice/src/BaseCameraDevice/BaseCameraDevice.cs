// Stands in for BaseCameraDevice.BaseCameraDevice of the camera vendors' device library: the base of every
// camera driver. The stand-in has none of the vendors' drivers; its one camera is the device manager's
// picture-folder camera. A driver that does not override them reports itself not connected and refuses
// live view, capture, movies and transfers.
using BaseCameraDevice.Classes;

namespace BaseCameraDevice;

public abstract class BaseCameraDevice : ICameraDevice
{
    public virtual string DeviceName { get; protected set; } = string.Empty;

    public virtual string DisplayName => DeviceName;

    public virtual string Manufacturer { get; protected set; } = string.Empty;

    public virtual string SerialNumber { get; protected set; } = string.Empty;

    public virtual bool IsConnected { get; protected set; }

    public virtual int Battery { get; protected set; }

    public virtual PropertyValue<long> Mode { get; protected set; } = null!;

    public virtual PropertyValue<long> IsoNumber { get; protected set; } = null!;

    public virtual PropertyValue<long> ShutterSpeed { get; protected set; } = null!;

    public virtual PropertyValue<long> FNumber { get; protected set; } = null!;

    public virtual PropertyValue<long> WhiteBalance { get; protected set; } = null!;

    public virtual PropertyValue<long> ExposureCompensation { get; protected set; } = null!;

    public virtual PropertyValue<long> FocusMode { get; protected set; } = null!;

    public virtual PropertyValue<long> CompressionSetting { get; protected set; } = null!;

    public virtual PropertyValue<long> ExposureMeteringMode { get; protected set; } = null!;

    public virtual IList<PropertyValue<long>> AdvancedProperties { get; } = new List<PropertyValue<long>>();

    public event PhotoCapturedEventHandler? PhotoCaptured;

    public virtual void StartLiveView() => throw NotConnected();

    public virtual void StopLiveView()
    {
    }

    public virtual byte[]? GetLiveViewImage() => throw NotConnected();

    public virtual void CapturePhoto() => throw NotConnected();

    public virtual void StartRecordMovie() => throw NotConnected();

    public virtual void StopRecordMovie() => throw NotConnected();

    public virtual void TransferFile(object? handle, string path) => throw NotConnected();

    protected DeviceException NotConnected() => new("The camera is not connected.", 0x2002);

    /// <summary>Announces a file the camera made (a driver raises PhotoCaptured through this).</summary>
    protected void OnPhotoCaptured(PhotoCapturedEventArgs eventArgs) => PhotoCaptured?.Invoke(this, eventArgs);
}
