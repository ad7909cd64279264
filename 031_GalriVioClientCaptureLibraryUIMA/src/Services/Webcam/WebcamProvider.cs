/*
 * Supplies webcams from two sources and opens them as capture devices. The constructor starts a
 * background watcher that raises DeviceConnectionStatusChanged when a video capture device is
 * added or removed. EnumerateAsync lists WinRT video capture devices, then appends DirectShow
 * devices whose normalized names are not already present, marking each with a prefixed id.
 * OpenAsync uses that prefix to choose an OpenCV- or WinRT-backed device and keeps the devices
 * list as the set of open instances. Reopening an id copies rotation and mirror settings from the
 * old instance and disposes it within a bounded wait.
 */
using GalriVio.Client.CaptureLibrary.Diagnostics;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.CaptureLibrary.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Webcam;

public partial class WebcamProvider : ICameraProvider
{
    /// <summary>
    /// Open devices, at most one per UniqueId, because OpenAsync removes any earlier instance
    /// before adding the new one.
    /// </summary>
    private readonly List<ICaptureDevice> devices = new();

    // Device Connection status management
    public EventHandler<DeviceEventArgs>? DeviceConnectionStatusChanged { get; set; }

    public CameraType Type => CameraType.Webcam;

    private Windows.Devices.Enumeration.DeviceWatcher? _watcher;

    public WebcamProvider()
    {
        var deviceClass = Windows.Devices.Enumeration.DeviceClass.VideoCapture;
        string handlerName = deviceClass.ToString();
        // The watcher also raises Added for devices already present during its first enumeration,
        // not only for devices plugged in later.
        _watcher = Windows.Devices.Enumeration.DeviceInformation.CreateWatcher(Windows.Devices.Enumeration.DeviceClass.VideoCapture);

        _watcher.Added += OnDeviceAdded;
        _watcher.Removed += OnDeviceRemoved;
        _watcher.Updated += OnDeviceUpdated;
        _watcher.Start();
    }

    /// <summary>
    /// A missing property leaves the out value null, so model and manufacturer become empty
    /// strings. Position is always External here, unlike in EnumerateAsync.
    /// </summary>
    private void OnDeviceAdded(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformation di)
    {
        var id = di.Id;

        di.Properties.TryGetValue("System.Devices.ModelName", out object? v);

        string model = v?.ToString() ?? "";

        string name = di.Name;

        di.Properties.TryGetValue("System.Devices.Manufacturer", out object? obj);

        string manufacturer = obj?.ToString() ?? "";


        CaptureDeviceInfo info = new CaptureDeviceInfo(id, model, name, manufacturer, CameraPosition.External, CameraType.Webcam);

        DeviceConnectionStatusChanged?.Invoke(this, new DeviceEventArgs(info, true));
    }

    /// <summary>
    /// A removal update carries only the id, so the id also serves as the name. The false flag
    /// marks a disconnect.
    /// </summary>
    private void OnDeviceRemoved(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformationUpdate update)
    {
        CaptureDeviceInfo info = new CaptureDeviceInfo(update.Id, "", update.Id, "", CameraPosition.External, CameraType.Webcam);

        DeviceConnectionStatusChanged?.Invoke(this, new DeviceEventArgs(info, false));

    }
    private void OnDeviceUpdated(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformationUpdate update)
    {
    }

    // internal/private prefix — used to distinguish OpenCV DShow-backed devices.
    // ID format: "dshow://<device_path>"
    internal const string VirtualPrefix = "dshow://";

    /// <summary>
    /// Cancellation stops either loop early and returns the partial list rather than throwing. For
    /// example, WinRT cameras named A and B plus DirectShow cameras named A and C give three
    /// entries; C's id is the prefix followed by its device path.
    /// </summary>
    public async Task<IReadOnlyList<CaptureDeviceInfo>> EnumerateAsync(CancellationToken ct = default)
    {
        // Mapping servisini yükle
        await CameraMapper.InitializeAsync();

        string[] properties = new[] { "System.Devices.Manufacturer", "System.Devices.ModelName" };
        DeviceClass handler = DeviceClass.VideoCapture; // VideoCapture ile
        string handlerName = handler.ToString();

        var devs = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);

        var result = new List<CaptureDeviceInfo>(devs.Count);
        foreach (var d in devs)
        {
            if (ct.IsCancellationRequested) break;

            var manufacturer = string.Empty;
            var model = string.Empty;

            // Extra properties varsa alabilirsin (Manufacturer/ModelName); bazı sürücülerde boş gelebilir.
            try
            {
                // A second lookup per device requests the two extra properties. Any failure leaves
                // both values empty.
                var extDevice = await DeviceInformation.CreateFromIdAsync(d.Id, properties);
                if (extDevice.Properties is not null)
                {
                    // Only string values are taken; a value of any other type leaves the field
                    // empty.
                    if (extDevice.Properties.TryGetValue("System.Devices.Manufacturer", out var mObj) && mObj is string m)
                        manufacturer = m;
                    if (extDevice.Properties.TryGetValue("System.Devices.ModelName", out var pObj) && pObj is string p)
                        model = p;
                }
            }
            catch { /* best effort */ }

            var position = CameraPosition.External;

            try
            {
                // A null EnclosureLocation, or a panel other than Front or Back, maps to External.
                position = d.EnclosureLocation?.Panel switch
                {
                    Windows.Devices.Enumeration.Panel.Front => CameraPosition.Front,
                    Windows.Devices.Enumeration.Panel.Back => CameraPosition.Back,
                    _ => CameraPosition.External
                };
            }
            catch { /* best effort */ }

            result.Add(new CaptureDeviceInfo(
                uniqueId: d.Id,        // WinRT path — MediaCapture dahili olarak kullanıyor
                modelId: model ?? string.Empty,
                name: d.Name ?? "Unknown Camera",
                manufacturer: manufacturer ?? string.Empty,
                position: position,
                deviceType: CameraType.Webcam));
        }

        // DSHOW SANAL CİHAZLAR — sadece DirectShow'da ayrı isimle görünenler
        // WinRT ile aynı isimde olanlar atlanır (çakışma etmesin)
        try
        {
            // The set holds WinRT names only, so two DirectShow devices with the same name are
            // both added.
            var winrtNames = new HashSet<string>(
                result.Select(r => NormalizeName(r.Name)),
                StringComparer.Ordinal);

            // An exception part way through keeps the WinRT entries plus any DirectShow entries
            // already appended.
            foreach (var dsDev in DirectShowDeviceEnumerator.Enumerate())
            {
                if (ct.IsCancellationRequested) break;
                if (winrtNames.Contains(NormalizeName(dsDev.FriendlyName))) continue; // WinRT zaten var
                result.Add(new CaptureDeviceInfo(
                    uniqueId: VirtualPrefix + dsDev.DevicePath,
                    modelId: string.Empty,
                    name: dsDev.FriendlyName,
                    manufacturer: string.Empty,
                    position: CameraPosition.External,
                    deviceType: CameraType.Webcam));
            }
        }
        catch { /* DirectShow enum hatası — WinRT listesi yeterli */ }

        return result;
    }

    public async Task<ICaptureDevice> OpenAsync(CaptureDeviceInfo id, CancellationToken ct = default)
    {
        // The earlier instance is matched on UniqueId alone.
        var old = devices.Find(x => x.Id.UniqueId == id.UniqueId);
        ICaptureDevice device;

        if (id.UniqueId != null && id.UniqueId.StartsWith(VirtualPrefix, StringComparison.Ordinal))
        {
            // DirectShow path — use WebcamOpenCVDevice
            var devicePath = id.UniqueId.Substring(VirtualPrefix.Length);
            // Device path'inden DirectShow index'ini çöz.
            int index = DirectShowDeviceEnumerator.ResolveIndexByDevicePath(devicePath);
            device = new WebcamOpenCVDevice(id, index, devicePath);
        }
        else
        {
            device = new WebcamDevice(id);
        }

        // The old instance is removed and its bounded disposal awaited before the new device
        // starts. This gives its teardown up to the timeout to release the camera first.
        if (old != null)
        {
            device.SetRotation(old.Rotation);
            device.SetPreviewMirror(old.PreviewMirror);
            devices.Remove(old);
            await DisposeDiscardedAsync(old).ConfigureAwait(false);
        }

        // The device is added before Start so the catch block has a tracked entry to remove.
        devices.Add(device);
        try
        {
            device.Start();
        }
        catch
        {
            // Start() failed: roll back so no untracked instance keeps holding the
            // camera, release it in the background, then rethrow to the caller.
            devices.Remove(device);
            try { device.Stop(); } catch { }
            // Disposal is not awaited, so the caller gets the Start exception without waiting for
            // the teardown.
            _ = DisposeDiscardedAsync(device);
            throw;
        }
        CameraLogHub.Log("[CAM-COUNT] cihaz açıldı '" + id.Name + "' " + CameraResourceCounters.Snapshot());
        return device;
    }

    // Bounded dispose of a discarded device. Never block the opener on a stuck
    // device's teardown: after the timeout the dispose keeps running in the
    // background and is counted as orphaned.
    private static readonly TimeSpan DiscardedDisposeTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// WaitAsync limits only how long this method waits; a timed-out DisposeAsync keeps running.
    /// Every exception is logged here and never rethrown, so a discard never fails the caller.
    /// </summary>
    private static async Task DisposeDiscardedAsync(ICaptureDevice old)
    {
        // Stop runs before disposal, and any exception it throws is ignored.
        try { old.Stop(); } catch { }
        try
        {
            await old.DisposeAsync().AsTask().WaitAsync(DiscardedDisposeTimeout).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // Record the stuck dispose as orphaned and log it.
            CameraResourceCounters.OrphanedDispose();
            CameraLogHub.Log(
                $"[CAM-COUNT] cihaz dispose TIMEOUT ({DiscardedDisposeTimeout.TotalSeconds:0}s) " +
                $"'{old.Id?.Name}' — arka planda devam ediyor {CameraResourceCounters.Snapshot()}");
        }
        catch (Exception ex)
        {
            CameraLogHub.Log($"[CAM-COUNT] cihaz dispose hata '{old.Id?.Name}': {ex.GetType().Name} {ex.Message}");
        }
    }
}
