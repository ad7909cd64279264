/*
 * Adapts the base GoPro provider to a shared GoProController and the static BLE and WiFi connector
 * helpers, forwarding scans, connects and availability checks to them. ScanForDevicesAsync turns
 * each scanned GoProDevice into a GoProDeviceModel for the base class and caches the device by
 * DeviceId. Later connect calls look up that cached instance, so the controller works on the same
 * objects the scan returned. Controller state changes are forwarded through FireConnectionState,
 * and a Bluetooth access check gates every scan before the base scan logic runs.
 */
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Models;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Bluetooth;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Wifi;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.CaptureLibrary.Core.Models;
using Microsoft.Maui.ApplicationModel;


namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.GoPro
{
    /// <summary>
    /// GoPro provider for MAUI.
    /// All BLE/WiFi operations delegate into the shared GoProController/Connector
    /// single source of truth — no duplicate connector code.
    /// </summary>
    public sealed class GoProCameraProvider : GoProProviderBase
    {
        private readonly GoProController _goProController;
        /// <summary>
        /// Filled by ScanForDevicesAsync, which clears it on each scan, and by
        /// GetOrCreateWindowsDevice for models missing from the latest scan.
        /// </summary>
        private readonly Dictionary<string, GoProDevice> _windowsDevices = new();           // deviceId → GoProDevice (full model)

        public GoProCameraProvider(
            GoProDeviceRepository goProDeviceRepository,
            IUserDialogNotifier userDialogNotifier,
            EventManagementService eventManagement,
            ISettingsService settingsService)
            : base(goProDeviceRepository, userDialogNotifier, eventManagement, settingsService)
        {
            GoProLog.LogSessionStart();
            _goProController = new GoProController();
            // Every controller state is logged and passed on to the base class's listeners, so
            // controller-driven changes reach the UI the same way provider-driven ones do.
            _goProController.ConnectionStateChanged += (_, state) =>
            {
                GoProLog.Log($"[GoProProvider] Controller state → {state}");
                FireConnectionState(state);
            };

            GoProLog.Log("[GoProProvider] Initialized — BLE/WiFi idle until event opens with GoPro or user clicks 'Connect a New GoPro'");
        }

        // ────────────────────────────────────────
        // Template method overrides — Auto-connect
        // ────────────────────────────────────────

        protected override async Task OnSelectedCameraIsGoProAsync()
        {
            // On the auto-connect path, Bluetooth being off ends the call quietly: no scan, no
            // dialog and no state change.
            if (!GoProBleConnector.IsBluetoothOn())
            {
                GoProLog.Log("[GoProProvider] OnSelectedCameraIsGoPro: Bluetooth OFF — skip auto-scan");
                return;
            }

            GoProLog.Log("[GoProProvider] OnSelectedCameraIsGoPro: Bluetooth ON — starting silent BLE scan");
            // Passing isEventTrigger true means a failed access check below only fires the Error
            // state and shows no dialog.
            await ScanBluetoothAsync(isEventTrigger: true);
        }

        protected override Task<bool> IsBluetoothAvailableAsync()
            => Task.FromResult(GoProBleConnector.IsBluetoothOn());

        protected override Task<List<string>> GetVisibleWifiSsidsAsync()
            => Task.FromResult(GoProWifiConnector.GetAllWifis() ?? new List<string>());

        // ────────────────────────────────────────
        // Platform-specific operations (Windows)
        // ────────────────────────────────────────

        protected override async Task<List<GoProDeviceModel>> ScanForDevicesAsync()
        {
            var windowsDevices = await _goProController.ScanAsync();

            // Devices missing from the newest scan are dropped. For example, if one scan finds A
            // and B and the next finds only B, a later connect to A's model builds a fresh
            // GoProDevice from that model's fields.
            _windowsDevices.Clear();
            var models = new List<GoProDeviceModel>(windowsDevices.Count);

            foreach (var wd in windowsDevices)
            {
                // The indexer overwrites, so if a scan repeats a DeviceId the cache keeps the last
                // device while the returned list holds one model per scanned entry.
                _windowsDevices[wd.DeviceId] = wd;
                models.Add(new GoProDeviceModel
                {
                    DeviceId = wd.DeviceId,
                    DeviceName = wd.DeviceName,
                    WifiSsid = wd.WifiSsid,
                    WifiPassword = wd.WifiPassword,
                    IsBleConnected = wd.IsBleConnected,
                    IsWifiConnected = wd.IsWifiConnected
                });
            }

            return models;
        }

        protected override async Task<bool> PlatformConnectAsync(GoProDeviceModel model, CancellationToken ct = default)
        {
            // The cached device is reused so that connection flags the controller sets land on the
            // instance from the scan.
            var device = GetOrCreateWindowsDevice(model);
            return await _goProController.ConnectAsync(device, ct);
        }

        protected override async Task<bool> PlatformConnectWifiOnlyAsync(GoProDeviceModel model, bool skipWifiConnect, CancellationToken ct = default)
        {
            var device = GetOrCreateWindowsDevice(model);
            return await _goProController.ConnectWifiOnlyAsync(device, skipWifiConnect, ct);
        }

        protected override GalriVio.Client.CaptureLibrary.Interfaces.ICaptureDevice CreateCaptureDevice(CaptureDeviceInfo info)
            => new GoProCaptureDevice(info, _goProController);

        protected override Task<bool> IsWifiAvailableAsync() // in class GoProCameraProvider - override with Windows-specific WiFi availability check
             => GoProWifiConnector.IsWifiOnAsync();

        protected override Task<string> GetCurrentSsidAsync() // in class GoProCameraProvider - override with Windows-specific current SSID check
            => Task.FromResult(GoProWifiConnector.GetCurrentSsid());


        public override async Task ScanBluetoothAsync(bool isEventTrigger = false)
        {
            (bool ok, string msg) = await GoProBleScanner.CheckBluetoothAccessAsync();
            GoProLog.Log($"[GoProProvider] ScanBluetooth: BLE access check → ok={ok}, msg='{msg}'");

            // The Error state fires whatever the trigger, but the dialog is shown only for a
            // user-started scan.
            if (!ok)
            {
                FireConnectionState(GalriVio.Client.CaptureLibrary.GoProLibrary.Models.GoProConnectionState.Error);
                if (!isEventTrigger)
                {
                    // The dialog task is discarded, so the method returns without waiting for the
                    // user to dismiss it.
                    _ = _userDialogNotifier.ShowDialogMessageAsync(
                        UserDialogNotifierType.Error,
                        $"Bluetooth access check failed:\n{msg}\n\nIf running from a copied folder (not installed), this may require MSIX installation.",
                        "Bluetooth Access Error", "OK");
                }
                return;
            }

            // The access check passed, so the base class carries out the scan itself.
            await base.ScanBluetoothAsync(isEventTrigger);
        }

        // ────────────────────────────────────────
        // Windows-specific: adapter preference
        // ────────────────────────────────────────

        public void SetPreferredWifiAdapter(string? adapterId)
        {
            GoProLog.Log("[GoProProvider] SetPreferredWifiAdapter: " + adapterId);
            _goProController.PreferredWifiAdapterId = adapterId;
        }

        public async Task RetruBluetoothAsync()
        {
            GoProLog.Log("[GoProProvider] RetryBluetooth called");
            // _selectedDevice comes from the base class; with no selection the user is told to
            // pick a device and nothing connects.
            if (_selectedDevice == null)
            {
                GoProLog.Log("[GoProProvider] RetryBluetooth: No GoPro selected");
                _ = _userDialogNotifier.ShowDialogMessageAsync(
                    UserDialogNotifierType.Error,
                    "Please Select GoPro device.",
                    "GoPro Device Not Connected", "OK");

                return;
            }

            GoProLog.Log("[GoProProvider] RetryBluetooth: Connecting to " + _selectedDevice.DeviceName);

            var device = GetOrCreateWindowsDevice(_selectedDevice);
            // The connect runs on the main thread with no cancellation token, and its bool result
            // is discarded, so failure is reported only through the controller's state events.
            await MainThread.InvokeOnMainThreadAsync(() =>
                _goProController.ConnectAsync(device));
        }

        ///
        /// --- Windows-only - get a list of recent log lines from ring buffer.
        ///
        public override IReadOnlyList<string> GetRecentLogs(int count)
        {
            // The count is passed straight through to the ring buffer.
            return GoProLogRingBuffer.GetRecent(count);
        }
        // ────────────────────────────────────────
        // Helpers
        // ────────────────────────────────────────

        private GoProDevice GetOrCreateWindowsDevice(GoProDeviceModel model)
        {
            // A cached device is returned as is, even if the model now carries a different SSID or
            // password.
            if (_windowsDevices.TryGetValue(model.DeviceId, out var existing))
                return existing;

            var newDevice = new GoProDevice
            {
                DeviceId = model.DeviceId,
                DeviceName = model.DeviceName,
                WifiSsid = model.WifiSsid,
                WifiPassword = model.WifiPassword,
                IsBleConnected = model.IsBleConnected,
                IsWifiConnected = model.IsWifiConnected
            };

            // Storing the new device means repeated connects for this id reuse it until the next
            // scan clears the cache.
            _windowsDevices[model.DeviceId] = newDevice;
            return newDevice;
        }
    }
}
