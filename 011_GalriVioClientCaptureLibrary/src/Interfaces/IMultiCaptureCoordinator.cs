/*
 * Declares a coordinator that runs one photo or video operation on several capture devices; the
 * photo and stop calls return one CaptureResult per device, keyed by its CaptureDeviceInfo.
 */
using GalriVio.CaptureLibrary.Core.Models;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// Runs the same capture operation on several cameras at once.
/// </summary>
public interface IMultiCaptureCoordinator
{
    Task<IReadOnlyDictionary<CaptureDeviceInfo, CaptureResult>> TakePhotoAsync(
        PhotoCaptureOptions options, IEnumerable<CaptureDeviceInfo> devices, CancellationToken ct = default);

    /// <summary>
    /// Takes the devices before the options, the reverse of TakePhotoAsync.
    /// </summary>
    Task StartVideoAsync(
        IEnumerable<CaptureDeviceInfo> devices, VideoCaptureOptions options, CancellationToken ct = default);

    Task<IReadOnlyDictionary<CaptureDeviceInfo, CaptureResult>> StopVideoAsync(
        IEnumerable<CaptureDeviceInfo> devices, CancellationToken ct = default);
}
