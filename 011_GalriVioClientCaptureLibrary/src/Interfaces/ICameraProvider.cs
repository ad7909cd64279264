using GalriVio.CaptureLibrary.Core.Models;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// One camera backend (webcam, DSLR, GoPro, desktop editing): lists its devices and opens them.
/// </summary>
public interface ICameraProvider
{
    /// <summary>Raised when a device of this provider is connected or disconnected.</summary>
    EventHandler<DeviceEventArgs>? DeviceConnectionStatusChanged { get; set; }

    /// <summary>The camera type this provider serves; the factory keys providers by its Id.</summary>
    CameraType Type { get; }

    Task<IReadOnlyList<CaptureDeviceInfo>> EnumerateAsync(CancellationToken ct = default);

    Task<ICaptureDevice> OpenAsync(CaptureDeviceInfo id, CancellationToken ct = default);
}
