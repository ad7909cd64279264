/*
 * Scans Bluetooth LE association endpoints for a bounded time and returns those whose name
 * contains a fixed text, ignoring case. A DeviceWatcher feeds Added and Updated events into a
 * locked dictionary and result list. A TaskCompletionSource is completed by whichever comes first:
 * enumeration completing, the watcher stopping, or a linked token firing on timeout or caller
 * cancellation. Cancellation therefore returns the partial list instead of throwing. The finally
 * blocks detach every handler, stop the watcher if it is still running, and dispose the token
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.GoPro;

/// <summary>
/// GoPro cihazlarını Bluetooth LE üzerinden tarayan servis.
/// </summary>
internal static class GoProBluetoothScanner
{
    private static readonly string[] RequiredProperties =
    {
        "System.Devices.Aep.Bluetooth.Le.IsConnectable",
        "System.Devices.Aep.IsConnected"
    };

    private const string BleSelector =
        "System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\"";

    /// <summary>
    /// Belirtilen süre boyunca BLE üzerinden etrafındaki GoPro cihazlarını tarar.
    /// </summary>
    /// <param name="timeout">Tarama süresi (varsayılan: 10 saniye).</param>
    /// <param name="ct">İptal jetonu.</param>
    /// <returns>Bulunan GoPro cihaz listesi.</returns>
    public static async Task<IReadOnlyList<DeviceInformation>> ScanForGoProsAsync(
        TimeSpan? timeout = null,
        CancellationToken ct = default)
    {
        // RunContinuationsAsynchronously keeps the awaiting caller's continuation off the
        // watcher's event thread that calls TrySetResult.
        var tcs = new TaskCompletionSource<IReadOnlyList<DeviceInformation>>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        var allDevices = new Dictionary<string, DeviceInformation>();
        var goPros = new List<DeviceInformation>();

        var watcher = DeviceInformation.CreateWatcher(
            aqsFilter: BleSelector,
            additionalProperties: RequiredProperties,
            DeviceInformationKind.AssociationEndpoint);

        // Safe to call several times, since only the first result is kept. The list is copied, so
        // later Added events cannot change what the caller receives.
        void OnComplete()
        {
            if (!tcs.Task.IsCompleted)
                tcs.TrySetResult(goPros.ToList());
        }

        TypedEventHandler<DeviceWatcher, DeviceInformation>? onAdded = (s, args) =>
        {
            // Nameless endpoints are dropped before the name filter runs.
            if (string.IsNullOrEmpty(args.Name))
                return;

            if (!args.Name.Contains("GoPro", StringComparison.OrdinalIgnoreCase))
                return;

            // Both collections are guarded by the one lock because Added and Updated can arrive on
            // different threads.
            lock (allDevices)
            {
                // A repeated Added for the same Id replaces the dictionary entry but leaves only
                // one entry in the result list.
                allDevices[args.Id] = args;

                // Eğer bu GoPro listesinde yoksa ekle
                if (!goPros.Any(d => d.Id == args.Id))
                    goPros.Add(args);
            }
        };

        TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>? onUpdated = (s, update) =>
        {
            lock (allDevices)
            {
                // Only endpoints that passed the name filter receive updates; others are ignored.
                if (allDevices.TryGetValue(update.Id, out var device))
                    device.Update(update);
            }
        };

        TypedEventHandler<DeviceWatcher, object>? onEnumCompleted = (s, o) => OnComplete();
        TypedEventHandler<DeviceWatcher, object>? onStopped = (s, o) => OnComplete();

        // Handlers are attached before Start so no early event is missed.
        watcher.Added += onAdded;
        watcher.Updated += onUpdated;
        watcher.EnumerationCompleted += onEnumCompleted;
        watcher.Stopped += onStopped;

        // With a null timeout the scan lasts at most 10 s; if enumeration completes after 3 s, the
        // result returns at 3 s.
        var effectiveTimeout = timeout ?? TimeSpan.FromSeconds(10);
        var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

        try
        {
            cts.CancelAfter(effectiveTimeout);

            using var reg = cts.Token.Register(() =>
            {
                // Stop is called only in a running state, since stopping a watcher in another
                // state is not allowed.
                if (watcher.Status == DeviceWatcherStatus.Started ||
                    watcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                {
                    watcher.Stop();
                }
                OnComplete();
            });

            watcher.Start();

            try
            {
                return await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                watcher.Added -= onAdded;
                watcher.Updated -= onUpdated;
                watcher.EnumerationCompleted -= onEnumCompleted;
                watcher.Stopped -= onStopped;

                // The watcher is released however the wait ends.
                if (watcher.Status == DeviceWatcherStatus.Started ||
                    watcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                {
                    watcher.Stop();
                }
            }
        }
        finally
        {
            cts.Dispose();
        }
    }
}
