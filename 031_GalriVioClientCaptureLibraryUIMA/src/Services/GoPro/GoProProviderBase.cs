/*
 * Discovers GoPro cameras, lists them as capture devices, and connects to a selected one, leaving
 * the platform-specific Bluetooth, WiFi and device work to subclasses. Discovery has two sources:
 * a Bluetooth scan that replaces the in-memory device list, and stored devices whose WiFi SSID is
 * currently visible. EnumerateAsync merges both sources into capture-device entries. OpenAsync
 * looks the chosen entry up in that in-memory list, so an enumeration or scan has to run first. It
 * takes a WiFi-only path when the camera's keep-alive endpoint already answers, and otherwise runs
 * the full platform flow. Every state change goes through FireConnectionState, which updates the
 * exposed state, raises the state and display-info events, and reports telemetry.
 */
using System.Net.Sockets;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Constants;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.CaptureLibrary.Core.Models;
using Microsoft.Maui.Devices;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.GoPro;

public abstract class GoProProviderBase : ICameraProvider, IGoProConnectionService
{
    public System.EventHandler<DeviceEventArgs> DeviceConnectionStatusChanged { get; set; }
    public event System.EventHandler<GoProConnectionInfo> ConnectionInfoChanged;
    public event System.EventHandler<GoProConnectionState> ConnectionStateChanged;

    public GalriVio.CaptureLibrary.Core.Models.CameraType Type => GalriVio.CaptureLibrary.Core.Models.CameraType.GoPro;
    /// <summary>
    /// FireConnectionState is the only code here that writes this value. While connected it ignores
    /// scan states, so this can read Connected during a later scan.
    /// </summary>
    public GoProConnectionState CurrentConnectionState => _lastKnownState;
    public int LastScanCount => _lastScanCount;

    /// <summary>
    /// Starts as Disconnected. Subclasses should change it through FireConnectionState, not
    /// directly, so that the events and telemetry stay in step with it.
    /// </summary>
    protected GoProConnectionState _lastKnownState = GoProConnectionState.Disconnected;
    /// <summary>
    /// Written by ScanBluetoothAsync before it fires ScanComplete, because MapStateToInfo reads it
    /// to build the "found" text.
    /// </summary>
    protected int _lastScanCount;
    protected GoProDeviceModel _selectedDevice;
    protected readonly GoProDeviceRepository _goProDeviceRepository;
    protected readonly IUserDialogNotifier _userDialogNotifier;
    /// <summary>
    /// The working set that OpenAsync and RetryWifiAsync pick from. A Bluetooth scan replaces it,
    /// while SSID matching in GetConnectedGoProDevicesAsync only appends to it, so entries persist
    /// across enumerations.
    /// </summary>
    protected List<GoProDeviceModel> _devices = new List<GoProDeviceModel>();
    /// <summary>
    /// Refilled on every EnumerateAsync and returned to callers as this same list instance.
    /// </summary>
    protected List<GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo> _results = new List<GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo>();

    /// <summary>
    /// Holds one capture device per UniqueId, so repeated opens of the same camera reuse one
    /// object.
    /// </summary>
    private List<ICaptureDevice> _captureDeviceCache = new List<ICaptureDevice>();
    protected readonly EventManagementService _eventManagement;
    protected readonly ISettingsService _settingsService;
    /// <summary>
    /// Holds the last state sent to telemetry. It stays null until the first reportable state, and
    /// non-reportable states never change it.
    /// </summary>
    private GoProConnectionState? _lastTelemetryState;

    protected GoProProviderBase(GoProDeviceRepository goProDeviceRepository, IUserDialogNotifier userDialogNotifier, EventManagementService eventManagement, ISettingsService settingsService)
    {
        _goProDeviceRepository = goProDeviceRepository;
        _userDialogNotifier = userDialogNotifier;
        _eventManagement = eventManagement;
        _settingsService = settingsService;

        // The handler runs the selection check on a worker thread. The synchronous call below
        // covers an event that was already current before this subscription was made.
        _eventManagement.CurrentEventChanged += OnCurrentEventChanged;

        // If a session is already active when this provider is constructed
        // (late DI resolution, service restart), the event subscription above
        // will never fire — fall back to checking current state directly.
        if (_eventManagement.CurrentEvent != null)
            TryFireSelectedCameraIsGoProInit();
    }

    private void OnCurrentEventChanged(object sender, GalriVio.Client.SettingsLibrary.Models.Entities.EventLocalEntity e)
    {
        // A null event means the session was cleared, so there is no camera to prepare.
        if (e == null)
            return;

        // The task is not awaited, so exceptions thrown inside the check are not seen by the
        // event's raiser.
        _ = Task.Run(TryFireSelectedCameraIsGoProInit);
    }

    /// <summary>
    /// Runs the subclass hook only when the "CameraSelected" setting holds an id that matches a
    /// stored GoPro DeviceId, ignoring case. For example, a stored "ABC" matches a selected "abc".
    /// </summary>
    private void TryFireSelectedCameraIsGoProInit()
    {
        var cameraSelected = _settingsService.GetValue<GalriVio.Client.SettingsLibrary.Models.PickerEntry>("CameraSelected");
        var selectedId = cameraSelected?.Value;

        if (string.IsNullOrEmpty(selectedId))
        {
            Log("[GoProProvider] CurrentEventChanged: no camera selected — skip auto-scan");
            return;
        }

        // Only trigger for GoPro. Check the dynamic-device table directly (synchronous, no side effects).
        bool isGoPro = _goProDeviceRepository.GetAll().Any(d =>
            string.Equals(d.DeviceId, selectedId, StringComparison.OrdinalIgnoreCase));

        if (!isGoPro)
        {
            Log($"[GoProProvider] CurrentEventChanged: selected camera '{selectedId}' is not a known GoPro — skip auto-scan");
            return;
        }

        Log($"[GoProProvider] CurrentEventChanged: selected camera '{selectedId}' is GoPro — triggering platform init");
        // Fire-and-forget. The base hook returns a completed task, so only subclasses that
        // override it do any work.
        _ = OnSelectedCameraIsGoProAsync();
    }

    /// <summary>
    /// Subclass extension points. WiFi is assumed available and the current SSID is assumed unknown
    /// (null) unless a platform overrides these.
    /// </summary>
    protected virtual Task OnSelectedCameraIsGoProAsync() => Task.CompletedTask;
    protected abstract Task<bool> IsBluetoothAvailableAsync();
    protected virtual Task<bool> IsWifiAvailableAsync() => Task.FromResult(true);
    protected virtual Task<string> GetCurrentSsidAsync() => Task.FromResult<string>(null);
    protected abstract Task<List<string>> GetVisibleWifiSsidsAsync();

    protected void Log(string msg)
    {
        // VERBOSE LOGS DEVRE DIŞI - Telemetri sistemi yeterli
    }

    /// <summary>
    /// Only these four states reach telemetry. The in-progress steps such as Scanning or
    /// ConnectingWifi are left out.
    /// </summary>
    private static bool IsTelemetryWorthy(GoProConnectionState state) =>
        state == GoProConnectionState.Disconnected
        || state == GoProConnectionState.Connected
        || state == GoProConnectionState.Error
        || state == GoProConnectionState.WifiLost;

    private void ReportStateIfWorthy(GoProConnectionState state)
    {
        // Sends a state only when it differs from the last one sent. Because other states do not
        // reset the record, Connected → Scanning → Connected is reported once.
        if (IsTelemetryWorthy(state) && _lastTelemetryState != state)
        {
            GoProTelemetry.Event("gopro_state", ("state", state.ToString()), ("previous", _lastTelemetryState?.ToString() ?? "none"));
            _lastTelemetryState = state;
        }
    }

    private static bool IsScanLifecycle(GoProConnectionState state) =>
        state == GoProConnectionState.Scanning || state == GoProConnectionState.ScanComplete;

    protected void FireConnectionState(GoProConnectionState state)
    {
        ReportStateIfWorthy(state);
        // While connected, a scan must not make the provider look disconnected. Scanning and
        // ScanComplete therefore update only the display info and leave _lastKnownState and
        // ConnectionStateChanged untouched.
        if (IsScanLifecycle(state) && _lastKnownState == GoProConnectionState.Connected)
        {
            ConnectionInfoChanged?.Invoke(this, MapStateToInfo(state));
            return;
        }
        // The state is stored before the events are raised, so handlers that read
        // CurrentConnectionState see the new value.
        _lastKnownState = state;
        ConnectionStateChanged?.Invoke(this, state);
        ConnectionInfoChanged?.Invoke(this, MapStateToInfo(state));
    }

    /// <summary>
    /// Turns a state into display text, a status style name and two flags. Any state not listed
    /// here maps to "Unknown" in gray.
    /// </summary>
    protected GoProConnectionInfo MapStateToInfo(GoProConnectionState state)
    {
        switch (state)
        {
            case GoProConnectionState.Disconnected:
                return new GoProConnectionInfo("Disconnected", "status-gray", false, false);
            case GoProConnectionState.Scanning:
                return new GoProConnectionInfo("Scanning for GoPro...", "status-blue", true, false);
            case GoProConnectionState.ScanComplete:
                // Depends on _lastScanCount having been set before ScanComplete fired. For
                // example, a count of 2 gives "2 GoPro found — select from camera list".
                if (_lastScanCount > 0)
                    return new GoProConnectionInfo($"{_lastScanCount} GoPro found — select from camera list", "status-green", false, false);
                return new GoProConnectionInfo("No GoPro found", "status-gray", false, false);
            case GoProConnectionState.TestingWifi:
                return new GoProConnectionInfo("Testing WiFi connection...", "status-orange", true, false);
            case GoProConnectionState.ConnectingBle:
                return new GoProConnectionInfo("Pairing Bluetooth...", "status-orange", true, false);
            case GoProConnectionState.ReadingCredentials:
                return new GoProConnectionInfo("Reading WiFi credentials...", "status-orange", true, false);
            case GoProConnectionState.EnablingWifiAp:
                return new GoProConnectionInfo("Enabling GoPro WiFi hotspot...", "status-orange", true, false);
            case GoProConnectionState.ConnectingWifi:
                return new GoProConnectionInfo("Connecting to GoPro WiFi...", "status-orange", true, false);
            case GoProConnectionState.Connected:
                return new GoProConnectionInfo("Connected", "status-green", false, false);
            case GoProConnectionState.WifiLost:
                return new GoProConnectionInfo("WiFi lost — reconnecting...", "status-red", true, true);
            case GoProConnectionState.Error:
                return new GoProConnectionInfo("Connection failed", "status-red", false, true);
            default:
                return new GoProConnectionInfo("Unknown", "status-gray", false, false);
        }
    }

    /// <summary>
    /// Probes the camera's keep-alive endpoint with a 3-second timeout. Any exception, including a
    /// timeout, gives false, and so does a non-success status code.
    /// </summary>
    protected async Task<bool> TestWifiConnection()
    {
        try
        {
            using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(3) };
            var response = await client.GetAsync(GalriVio.Client.CaptureLibrary.GoProLibrary.Services.GoProAddress.Http("http://10.5.5.9:8080/gopro/camera/keep_alive"));
            Log($"[GoProProvider] TestWifiConnection: {response.StatusCode}");
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Log($"[GoProProvider] TestWifiConnection: FAILED — {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Adds every stored device whose WiFi SSID is in view, comparing names without regard to case.
    /// It appends to _results and _devices without duplicating ids and never removes anything.
    /// </summary>
    protected async Task GetConnectedGoProDevicesAsync()
    {
        var deviceModels = _goProDeviceRepository.GetAll().ToList();

        // Gather every reachable SSID.
        var visibleSsids = await GetVisibleWifiSsidsAsync();
        // If the visible list is empty and the current SSID is null or empty, no stored device can
        // match and the loop adds nothing.
        if (visibleSsids.Count == 0)
        {
            // No visible SSID list: fall back to the current SSID.
            var current = await GetCurrentSsidAsync();
            if (!string.IsNullOrEmpty(current))
                visibleSsids = new List<string> { current };
        }

        Log($"[GoProProvider] GetConnectedGoProDevices: {deviceModels.Count} in DB, {visibleSsids.Count} WiFi SSIDs known");

        foreach (var model in deviceModels)
        {
            if (!visibleSsids.Any(s => string.Equals(s, model.WifiSsid, StringComparison.OrdinalIgnoreCase)))
            {
                Log($"[GoProProvider]   Skip {model.DeviceName} — SSID '{model.WifiSsid}' not reachable");
                continue;
            }
            Log($"[GoProProvider]   Match {model.DeviceName} — SSID '{model.WifiSsid}'");

            // Each match becomes a back-facing GoPro entry with an empty second field. A missing
            // name falls back to "Unknown Camera".
            var info = new GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo(model.DeviceId, string.Empty, model.DeviceName ?? "Unknown Camera", "GoPro", CameraPosition.Back, GalriVio.CaptureLibrary.Core.Models.CameraType.GoPro);

            if (!_results.Exists(x => x.UniqueId == model.DeviceId))
                _results.Add(info);

            if (!_devices.Exists(x => x.DeviceId == model.DeviceId))
                _devices.Add(model);
        }
    }

    /// <summary>
    /// Creates the device on first use only. The entry is cached even if the open that asked for it
    /// then fails.
    /// </summary>
    private ICaptureDevice GetCachedCaptureDevice(GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo info)
    {
        var existing = _captureDeviceCache.FirstOrDefault(x => x.Id.UniqueId == info.UniqueId);
        if (existing != null)
            return existing;

        var newDevice = CreateCaptureDevice(info);
        _captureDeviceCache.Add(newDevice);
        return newDevice;
    }

    protected abstract ICaptureDevice CreateCaptureDevice(GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo info);

    /// <summary>
    /// Clears _results, adds stored devices that are reachable by SSID, then adds anything else in
    /// _devices. For example, with stored A ("GP-A") and B ("GP-B"), visible "gp-a", and C from an
    /// earlier scan, the result is A and C.
    /// </summary>
    public async Task<IReadOnlyList<GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo>> EnumerateAsync(CancellationToken ct = default)
    {
        _results.Clear();
        await GetConnectedGoProDevicesAsync();

        foreach (var di in _devices)
        {
            // Devices found by an earlier Bluetooth scan stay listed even when their SSID is not
            // currently visible.
            if (!_results.Exists(x => x.UniqueId == di.DeviceId))
                _results.Add(new GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo(di.DeviceId, string.Empty, di.DeviceName ?? "Unknown Camera", "GoPro", CameraPosition.Back, GalriVio.CaptureLibrary.Core.Models.CameraType.GoPro));
        }

        Log($"[GoProProvider] EnumerateAsync → {_results.Count} devices");
        return _results;
    }

    public async Task<ICaptureDevice> OpenAsync(GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo info, CancellationToken ct = default)
    {
        Log($"[GoProProvider] OpenAsync: {info.Name} ({info.UniqueId})");

        // The capture device is looked up or created before the selection is validated, so it
        // exists even when this method returns null.
        var device = GetCachedCaptureDevice(info);

        // Matching against the in-memory list is case-sensitive, unlike IsKnownGoPro. An id that
        // is absent there, such as one never seen by an enumeration or scan, gives Error and null.
        _selectedDevice = _devices.FirstOrDefault(x => x.DeviceId == info.UniqueId);
        if (_selectedDevice == null)
        {
            Log($"[GoProProvider] OpenAsync: selectedDevice is NULL");
            FireConnectionState(GoProConnectionState.Error);
            return null;
        }

        // Check if already connected to GoPro WiFi before running the BLE state machine.
        Log($"[GoProProvider] OpenAsync: Testing existing WiFi connection...");
        FireConnectionState(GoProConnectionState.TestingWifi);
        // A successful probe tries the WiFi-only path without reconnecting. If that path fails,
        // control falls through to the full flow below.
        if (await TestWifiConnection())
        {
            Log($"[GoProProvider] OpenAsync: WiFi already connected → ConnectWifiOnlyAsync(skipWifiConnect: true)");
            // This path reports Connected itself but does not save the device to the repository.
            if (await PlatformConnectWifiOnlyAsync(_selectedDevice, skipWifiConnect: true, ct))
            {
                FireConnectionState(GoProConnectionState.Connected);
                return device;
            }
        }

        // Cancellation is checked only at this point, between the WiFi-only attempt and the full
        // flow. Any later response to the token depends on the platform method.
        ct.ThrowIfCancellationRequested();
        Log($"[GoProProvider] OpenAsync: WiFi not connected → starting BLE+WiFi flow");

        // The full Bluetooth-and-WiFi flow is run on the main thread.
        bool result = await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => await PlatformConnectAsync(_selectedDevice, ct));
        Log($"[GoProProvider] OpenAsync: PlatformConnectAsync result → {result}");

        // No state is fired here on failure, so the final state is whatever the platform flow last
        // reported.
        if (!result)
        {
            Log($"[GoProProvider] OpenAsync: Connection FAILED");
            return null;
        }

        Log($"[GoProProvider] OpenAsync: SUCCESS — saving to DB (SSID=" + _selectedDevice.WifiSsid + ")");
        // Saves the selected device's id, name, SSID and password with both connection flags set
        // to true. This happens only after a successful full flow.
        _goProDeviceRepository.InsertNotDuplicate(new GoProDeviceModel
        {
            DeviceId = _selectedDevice.DeviceId,
            DeviceName = _selectedDevice.DeviceName,
            WifiSsid = _selectedDevice.WifiSsid,
            WifiPassword = _selectedDevice.WifiPassword,
            IsBleConnected = true,
            IsWifiConnected = true
        });

        return device;
    }

    /// <summary>
    /// BLE tarama. EventTrigger ile çağrılırsa kullanıcıya dialog gösterilmez — sadece tarama yapar.
    /// Manuel UI'dan gelince kullanıcı onayı gerekir.
    /// </summary>
    public virtual async Task ScanBluetoothAsync(bool isEventTrigger = false)
    {
        // ── 1. Bluetooth açık mı? ──
        if (!await IsBluetoothAvailableAsync())
        {
            Log($"[GoProProvider] ScanBluetooth: Bluetooth not available (isEventTrigger={isEventTrigger})");
            // Error is fired in both modes. When isEventTrigger is true, this and the log are the
            // only results.
            FireConnectionState(GoProConnectionState.Error);

            // Event trigger ile geldiyse dialog gösterme, sadece logla
            if (!isEventTrigger)
            {
                _ = _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Info, "Bluetooth is turned off or not accessible. Please enable Bluetooth to scan for GoPro devices.", "Bluetooth Off", "OK", null, null, null);
            }
            return;
        }

        // ── 2. Manuel tarama mı? (UI'dan geldiyse onay iste) ──
        if (!isEventTrigger)
        {
            Log("[GoProProvider] ScanBluetooth: Asking user confirmation...");

            var tcs = new TaskCompletionSource<bool>();
            await _userDialogNotifier.ShowDialogMessageAsync(
                UserDialogNotifierType.Info,
                "GoPro'ya bağlanmak için Bluetooth taraması başlatılacak.\nGoPro cihazınızın açık ve yakında olduğundan emin olun.\n\nDevam edilsin mi?",
                "GoPro Bluetooth Scan",
                "Scan",
                () => { tcs.TrySetResult(true); return Task.CompletedTask; },
                "Cancel",
                () => { tcs.TrySetResult(false); return Task.CompletedTask; });

            // UserDialogNotifier bazı durumlarda event atmayabilir — sonucu false ile kapat
            tcs.TrySetResult(false);

            if (!await tcs.Task)
            {
                Log("[GoProProvider] ScanBluetooth: User cancelled");
                return;
            }
        }

        // ── 3. Tarama ──
        Log("[GoProProvider] ScanBluetooth: Starting BLE scan...");
        FireConnectionState(GoProConnectionState.Scanning);

        // Replaces the whole working set, so devices added earlier by SSID matching drop out until
        // the next enumeration.
        _devices = await ScanForDevicesAsync();
        _lastScanCount = _devices.Count;
        Log($"[GoProProvider] ScanBluetooth: Scan complete — {_lastScanCount} GoPro(s) found");

        // Fired after _lastScanCount is set so the info text shows the new count. If the provider
        // is already connected, only ConnectionInfoChanged is raised.
        FireConnectionState(GoProConnectionState.ScanComplete);

        // DeviceConnectionStatusChanged ile CaptureService'i haberdar et
        foreach (var deviceModel in _devices)
        {
            var info = new GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo(
                deviceModel.DeviceId,
                string.Empty,
                deviceModel.DeviceName ?? "Unknown Camera",
                "GoPro",
                CameraPosition.Back,
                GalriVio.CaptureLibrary.Core.Models.CameraType.GoPro);

            Log($"[GoProProvider] ScanBluetooth: Notifying CaptureService about {deviceModel.DeviceName}");
            // Each discovered device is announced as available, with true passed to
            // DeviceEventArgs. The entries use the same shape as those built during enumeration.
            DeviceConnectionStatusChanged?.Invoke(this,
                new DeviceEventArgs(info, true));
        }

        Log($"[GoProProvider] ScanBluetooth: {_devices.Count} device(s) discovered and notified");
    }

    /// <summary>
    /// Checks stored devices only, ignoring case. Null or empty ids give false.
    /// </summary>
    public bool IsKnownGoPro(string uniqueId)
    {
        if (string.IsNullOrEmpty(uniqueId)) return false;
        return _goProDeviceRepository.GetAll()
            .Any(d => string.Equals(d.DeviceId, uniqueId, StringComparison.OrdinalIgnoreCase));
    }

    protected abstract Task<List<GoProDeviceModel>> ScanForDevicesAsync();
    protected abstract Task<bool> PlatformConnectAsync(GoProDeviceModel device, CancellationToken ct = default);
    protected abstract Task<bool> PlatformConnectWifiOnlyAsync(GoProDeviceModel device, bool skipWifiConnect, CancellationToken ct = default);

    /// <summary>
    /// The base keeps no log buffer, so it always returns an empty list whatever count is asked
    /// for.
    /// </summary>
    public virtual IReadOnlyList<string> GetRecentLogs(int count)
        => Array.Empty<string>();

    /// <summary>
    /// Each check returns early with a dialog that is not awaited, in this order: WiFi off, no
    /// selected device, already on the expected SSID. Only after these does it choose between the
    /// full flow and a WiFi-only connect.
    /// </summary>
    public async Task RetryWifiAsync()
    {
        Log("[GoProProvider] RetryWifi called");

        if (!await IsWifiAvailableAsync())
        {
            Log("[GoProProvider] RetryWifi: WiFi OFF");
            _ = _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Info, "WiFi is turned off. Please enable WiFi to connect to GoPro device.", "WiFi Off", "OK", null, null, null);
            return;
        }

        if (_selectedDevice == null)
        {
            Log("[GoProProvider] RetryWifi: No GoPro selected");
            _ = _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Info, "Please Select GoPro device.", "GoPro Device Not Connected", "OK", null, null, null);
            return;
        }

        string currentSsid = await GetCurrentSsidAsync();
        Log($"[GoProProvider] RetryWifi: Current SSID='{currentSsid}', Expected='{_selectedDevice.WifiSsid}'");

        // The SSID comparison ignores case. For example, an expected "GP-1" with a current "gp-1"
        // counts as already connected.
        if (!string.IsNullOrEmpty(_selectedDevice.WifiSsid) &&
            _selectedDevice.WifiSsid.Equals(currentSsid, StringComparison.OrdinalIgnoreCase))
        {
            _ = _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Success, "WiFi already connected GoPro device.", "WiFi Already Connected", "OK", null, null, null);
            return;
        }

        // With no stored SSID, Bluetooth is needed to read credentials. With a stored SSID,
        // Bluetooth is needed only when that SSID is not visible. Note that List.Contains compares
        // with case.
        bool needsBle = string.IsNullOrEmpty(_selectedDevice.WifiSsid);
        if (!needsBle)
        {
            var visible = await GetVisibleWifiSsidsAsync();
            needsBle = visible.Count == 0 ||
                       !visible.Contains(_selectedDevice.WifiSsid);
            if (needsBle)
                Log($"[GoProProvider] RetryWifi: SSID '{_selectedDevice.WifiSsid}' not visible, need BLE to enable AP");
        }

        if (needsBle)
        {
            Log("[GoProProvider] RetryWifi: Starting full BLE+WiFi flow");
            // The result is ignored and no token is passed, so this retry cannot be cancelled from
            // here. Any state it reports comes from the platform flow.
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => await PlatformConnectAsync(_selectedDevice));
        }
        else
        {
            Log($"[GoProProvider] RetryWifi: SSID visible, connecting WiFi only to {_selectedDevice.WifiSsid}");
            // Here skipWifiConnect is false, so the platform method has to join the network
            // itself. Its boolean result is discarded.
            await PlatformConnectWifiOnlyAsync(_selectedDevice, skipWifiConnect: false);
        }
    }
}
