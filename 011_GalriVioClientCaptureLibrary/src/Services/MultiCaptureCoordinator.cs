/*
 * Runs the same capture operation on several devices concurrently. For each device it opens a
 * session through the capture service, runs the operation and disposes the session in a finally
 * block, then awaits all tasks together. Photo and stop-video results are returned keyed by device
 * info. If any device fails, the awaited WhenAll throws and no results are returned. Each method
 * opens its own sessions, so a stop call does not reuse the sessions from start.
 */
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.CaptureLibrary.Core.Models;

namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Aynı işlemi birden çok kamerada paralel yürütür: her cihaz açılır,
/// işlem yapılır ve sonunda bırakılır.
/// </summary>
public sealed class MultiCaptureCoordinator : IMultiCaptureCoordinator
{
    private readonly ICaptureService _captureService;

    public MultiCaptureCoordinator(ICaptureService captureService)
    {
        _captureService = captureService;
    }

    public async Task<IReadOnlyDictionary<CaptureDeviceInfo, CaptureResult>> TakePhotoAsync(
        PhotoCaptureOptions options, IEnumerable<CaptureDeviceInfo> devices, CancellationToken ct = default)
    {
        // The lambda starts once per device when WhenAll enumerates the sequence, so all devices
        // proceed in parallel.
        var tasks = devices.Select(async id =>
        {
            var device = await _captureService.OpenAsync(id, ct);
            try
            {
                var result = await device.TakePhotoAsync(options, ct);
                return (id, result);
            }
            finally
            {
                // The session is disposed even when the operation throws.
                if (device != null)
                {
                    await device.DisposeAsync();
                }
            }
        });

        var pairs = await Task.WhenAll(tasks);
        // Duplicate devices in the input make ToDictionary throw after all captures have finished.
        return pairs.ToDictionary(x => x.id, x => x.result);
    }

    public async Task StartVideoAsync(
        IEnumerable<CaptureDeviceInfo> devices, VideoCaptureOptions options, CancellationToken ct = default)
    {
        var tasks = devices.Select(async id =>
        {
            var device = await _captureService.OpenAsync(id, ct);
            try
            {
                // The session is disposed as soon as this start call returns.
                await device.StartVideoAsync(options, ct);
            }
            finally
            {
                if (device != null)
                {
                    await device.DisposeAsync();
                }
            }
        });

        await Task.WhenAll(tasks);
    }

    public async Task<IReadOnlyDictionary<CaptureDeviceInfo, CaptureResult>> StopVideoAsync(
        IEnumerable<CaptureDeviceInfo> devices, CancellationToken ct = default)
    {
        var tasks = devices.Select(async id =>
        {
            var device = await _captureService.OpenAsync(id, ct);
            try
            {
                // Stopping uses a freshly opened session for the device.
                var result = await device.StopVideoAsync(ct);
                return (id, result);
            }
            finally
            {
                if (device != null)
                {
                    await device.DisposeAsync();
                }
            }
        });

        var pairs = await Task.WhenAll(tasks);
        return pairs.ToDictionary(x => x.id, x => x.result);
    }
}
