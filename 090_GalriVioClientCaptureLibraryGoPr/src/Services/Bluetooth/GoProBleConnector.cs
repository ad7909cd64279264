/*
 * Connects to a GoPro camera over Bluetooth LE through the WinRT Bluetooth APIs and reads the
 * camera's Wi-Fi access point name and password. ConnectAsync opens the device and pairs it if
 * needed, retrying with fresh device handles. It then enumerates GATT characteristics into fields,
 * enables notifications and reads the credentials into the shared GoProDevice. The later command
 * methods (Wi-Fi toggle, query setup, credential re-read) depend on those fields and on the
 * IsConnected flag, so ConnectAsync must succeed first. Connection changes reach callers through
 * the paired, connected and disconnected events.
 */
using System;
using System.Threading.Tasks;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Models;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Bluetooth;

public class GoProBleConnector
{
    /// <summary>
    /// Current device handle; ConnectAsync may dispose and replace it between pairing attempts.
    /// </summary>
    BluetoothLEDevice _ble;
    /// <summary>
    /// The GATT characteristic fields are filled only by LoadGattServicesAsync and stay null when
    /// the camera does not expose the matching UUID.
    /// </summary>
    GattCharacteristic _readAPName, _readAPPass;
    GattCharacteristic _sendCmds, _notifyCmds;
    GattCharacteristic _setSettings, _notifySettings;
    GattCharacteristic _sendQueries, _notifyQueryResp;

    /// <summary>
    /// Cached result of IsPackagedApp; null means not yet checked.
    /// </summary>
    static bool? _isPackaged;

    /// <summary>
    /// Reads Package.Current once and caches the outcome. Any exception from that call is taken to
    /// mean the process has no package identity, so the result is false.
    /// </summary>
    public static bool IsPackagedApp()
    {
        if (_isPackaged != null) return _isPackaged.Value;
        try
        { _ = Windows.ApplicationModel.Package.Current.Id; _isPackaged = true; }
        catch { _isPackaged = false; }
        return _isPackaged.Value;
    }

    GoProDevice _device;
    public bool IsConnected { get; set; }
    public bool IsPaired { get; private set; }

    public event EventHandler<GoProPairedEventArgs> GoProPaired;
    public event EventHandler<GoProBleConnectedEventArgs> GoProBleConnected;
    public event EventHandler<GoProBleDisconnectedEventArgs> GoProBleDisconnected;

    /// <summary>
    /// Counts WMI Plug and Play entities of class Bluetooth and reports true only when more than
    /// one is found; one or zero gives false. Any WMI failure is logged and also gives false.
    /// </summary>
    public static bool IsBluetoothOn()
    {
        try
        {
            var searcher = new System.Management.ManagementObjectSearcher(
                "SELECT * FROM Win32_PnPEntity WHERE PNPClass = 'Bluetooth'");
            var devices = searcher.Get();
            var result = devices.Count > 1;
            GoProLog.Log($"[GoProBle] IsBluetoothOn: WMI PnPEntity count={devices.Count}, result={result}");
            return result;
        }
        catch (Exception ex)
        {
            GoProLog.LogError("[GoProBle] IsBluetoothOn: EXCEPTION", ex);
            return false;
        }
    }

    /// <summary>
    /// Sets the device that GetWifiCredentialsAsync and the disconnect handler write into, without
    /// connecting.
    /// </summary>
    public void SetDevice(GoProDevice device) => _device = device;

    /// <summary>
    /// Returns true only when the device is opened, paired (or already paired) and
    /// LoadGattServicesAsync succeeds. Every failure path returns false rather than throwing,
    /// except a failed re-acquire inside the pairing loop.
    /// </summary>
    public async Task<bool> ConnectAsync(GoProDevice device)
    {
        _device = device;
        GoProLog.Log($"[GoProBle] ConnectAsync: DeviceId='{device.DeviceId}', DeviceName='{device.DeviceName}'");

        try
        {
            GoProLog.Log("[GoProBle] ConnectAsync: Calling BluetoothLEDevice.FromIdAsync...");
            _ble = await BluetoothLEDevice.FromIdAsync(device.DeviceId);
        }
        catch (Exception ex)
        {
            GoProLog.LogError("[GoProBle] ConnectAsync: FromIdAsync EXCEPTION", ex);
            return false;
        }

        // FromIdAsync can return null instead of throwing, so both outcomes must be checked.
        if (_ble == null)
        {
            GoProLog.Log("[GoProBle] ConnectAsync: FromIdAsync returned NULL — device not reachable or access denied");
            return false;
        }

        GoProLog.Log($"[GoProBle] ConnectAsync: BLE device obtained. ConnectionStatus={_ble.ConnectionStatus}, DeviceId={_ble.DeviceId}");
        // Subscribed before pairing so that a disconnect during pairing still updates the flags.
        _ble.ConnectionStatusChanged += Ble_ConnectionStatusChanged;

        var isPackaged = IsPackagedApp();
        GoProLog.Log($"[GoProBle] ConnectAsync: IsPackagedApp={isPackaged}, OS={System.Environment.OSVersion}");

        if (!_ble.DeviceInformation.Pairing.IsPaired)
        {
            GoProLog.Log($"[GoProBle] ConnectAsync: Device NOT paired. CanPair={_ble.DeviceInformation.Pairing.CanPair}, ProtectionLevel={_ble.DeviceInformation.Pairing.ProtectionLevel}");
            {
                // Pair — retry up to 3 times
                bool pairOk = false;
                // Example: attempt 1 fails, the handle is disposed, the loop waits 2 s,
                // re-acquires the device and waits 1 s more, then attempt 2 succeeds and breaks.
                // If attempt 3 fails, the loop ends without waiting and pairOk stays false.
                for (int pairAttempt = 1; pairAttempt <= 3; pairAttempt++)
                {
                    GoProLog.Log($"[GoProBle] ConnectAsync: Pairing attempt {pairAttempt}/3...");
                    try
                    {
                        pairOk = await PairDeviceAsync(_ble);
                        if (pairOk)
                            break;

                        GoProLog.Log($"[GoProBle] ConnectAsync: Pairing attempt {pairAttempt} failed");
                    }
                    catch (ObjectDisposedException)
                    {
                        GoProLog.Log("[GoProBle] ConnectAsync: BLE device disposed during pairing, re-acquiring...");
                        // Clearing the handle makes the later Dispose call a no-op and forces a
                        // fresh FromIdAsync before the next attempt.
                        _ble = null;
                        // Continue to retry — don't break
                    }
                    catch (Exception ex)
                    {
                        GoProLog.LogError($"[GoProBle] ConnectAsync: Pairing attempt {pairAttempt} EXCEPTION", ex);
                    }

                    if (pairAttempt < 3)
                    {
                        try { _ble?.Dispose(); } catch { }
                        _ble = null;
                        GoProLog.Log("[GoProBle] ConnectAsync: Pairing failed, waiting 2s then re-acquiring BLE device...");
                        await Task.Delay(2000);

                        GoProLog.Log("[GoProBle] ConnectAsync: Re-acquiring BLE device...");
                        // This call is not inside a try block, so an exception here propagates out
                        // of ConnectAsync.
                        _ble = await BluetoothLEDevice.FromIdAsync(device.DeviceId);
                        if (_ble == null)
                        {
                            GoProLog.Log("[GoProBle] ConnectAsync: Re-acquire failed, device not reachable");
                            // With no handle there is nothing to pair, so the loop stops and the
                            // method returns false.
                            break;
                        }
                        // Each new handle needs its own subscription; the disposed one no longer
                        // raises events.
                        _ble.ConnectionStatusChanged += Ble_ConnectionStatusChanged;
                        // Give Bluetooth stack time to settle after re-acquire
                        await Task.Delay(1000);
                    }
                }

                if (!pairOk)
                {
                    GoProLog.Log($"[GoProBle] ConnectAsync: Pairing FAILED after 3 attempts");
                    return false;
                }

                IsPaired = true;
                GoProLog.Log($"[GoProBle] ConnectAsync: Pairing SUCCESS");
                GoProPaired?.Invoke(this, new GoProPairedEventArgs(device.DeviceName, device.DeviceId));
            }
        }
        else
        {
            GoProLog.Log("[GoProBle] ConnectAsync: Already paired — skipping pairing");
            IsPaired = true;
        }

        GoProLog.Log("[GoProBle] ConnectAsync: Loading GATT services...");
        return await LoadGattServicesAsync();
    }

    /// <summary>
    /// Returns false without pairing when CanPair is false. In that case it first tries to unpair,
    /// so the caller's next attempt may find the device pairable.
    /// </summary>
    async Task<bool> PairDeviceAsync(BluetoothLEDevice ble)
    {
        var dbi = ble.DeviceInformation;
        var pairing = dbi.Pairing;

        if (pairing.IsPaired)
            return true;

        if (!pairing.CanPair)
        {
            GoProLog.Log("[GoProBle] PairDevice: CanPair=false — attempting unpair first...");
            try
            {
                await pairing.UnpairAsync();
                await Task.Delay(1000); // give Bluetooth stack time
            }
            catch (Exception ex)
            {
                GoProLog.Log("[GoProBle] PairDevice: Unpair failed — " + ex.Message);
            }
            return false; // still can't pair — needs Settings
        }

        GoProLog.Log("[GoProBle] PairDevice: Using CustomPairing...");
        var customPairing = pairing.Custom;

        // Accepts every pairing request, whatever kind the system offers, so no user confirmation
        // is needed for the two kinds requested below.
        customPairing.PairingRequested += (sender, args) =>
        {
            GoProLog.Log($"[GoProBle] PairingRequested: Kind={args.PairingKind}");
            // Auto-accept the pairing.
            args.Accept();
        };

        var result = await customPairing.PairAsync(
            DevicePairingKinds.ConfirmOnly | DevicePairingKinds.ConfirmPinMatch,
            DevicePairingProtectionLevel.None);

        GoProLog.Log($"[GoProBle] PairDevice: CustomPairing result={result.Status}");
        // AlreadyPaired counts as success, so a race with another pairing does not fail the
        // connection.
        return result.Status == DevicePairingResultStatus.Paired ||
               result.Status == DevicePairingResultStatus.AlreadyPaired;
    }

    /// <summary>
    /// Walks every service and characteristic and binds known UUIDs to fields. Characteristic sets
    /// that fail to load are skipped silently. Any exception, including one from a write or
    /// credential read, makes the whole load return false and leaves IsConnected unchanged.
    /// </summary>
    async Task<bool> LoadGattServicesAsync()
    {
        try
        {
            GoProLog.Log("[GoProBle] LoadGattServices: Getting services...");
            var result = await _ble.GetGattServicesAsync();
            GoProLog.Log($"[GoProBle] LoadGattServices: Status={result.Status}, ServiceCount={result.Services?.Count ?? 0}");

            if (result.Status != GattCommunicationStatus.Success)
            {
                GoProLog.Log($"[GoProBle] LoadGattServices: FAILED — status={result.Status}");
                return false;
            }

            int charCount = 0;
            foreach (var svc in result.Services)
            {
                var chrResult = await svc.GetCharacteristicsAsync();
                if (chrResult.Status != GattCommunicationStatus.Success) continue;

                foreach (var chr in chrResult.Characteristics)
                {
                    var uuid = chr.Uuid.ToString();
                    charCount++;

                    switch (uuid)
                    {
                        // The case strings must match the lowercase, hyphenated form produced by
                        // Guid.ToString, or the characteristic is not found.
                        case "b5f90002-aa8d-11e3-9046-0002a5d5c51b":
                            _readAPName = chr;
                            GoProLog.Log("[GoProBle] LoadGattServices: Found ReadAPName characteristic");
                            break;
                            
                        case "b5f90003-aa8d-11e3-9046-0002a5d5c51b":
                            _readAPPass = chr;
                            GoProLog.Log("[GoProBle] LoadGattServices: Found ReadAPPass characteristic");
                            break;
                        case "b5f90072-aa8d-11e3-9046-0002a5d5c51b":
                            _sendCmds = chr;
                            GoProLog.Log("[GoProBle] LoadGattServices: Found SendCmds characteristic");
                            break;
                        case "b5f90073-aa8d-11e3-9046-0002a5d5c51b":
                            _notifyCmds = chr;
                            GoProLog.Log("[GoProBle] LoadGattServices: Enabling NotifyCmds...");
                            await EnableNotifyAsync(chr, NotifyCmds_ValueChanged);
                            break;

                        case "b5f90074-aa8d-11e3-9046-0002a5d5c51b":
                            _setSettings = chr;
                            GoProLog.Log("[GoProBle] LoadGattServices: Found SetSettings characteristic");
                            break;
                        case "b5f90075-aa8d-11e3-9046-0002a5d5c51b":
                            _notifySettings = chr;
                            GoProLog.Log("[GoProBle] LoadGattServices: Enabling NotifySettings...");
                            await EnableNotifyAsync(chr, NotifySettings_ValueChanged);
                            break;

                        case "b5f90076-aa8d-11e3-9046-0002a5d5c51b":
                            _sendQueries = chr;
                            GoProLog.Log("[GoProBle] LoadGattServices: Found SendQueries characteristic");
                            break;
                        case "b5f90077-aa8d-11e3-9046-0002a5d5c51b":
                            _notifyQueryResp = chr;
                            GoProLog.Log("[GoProBle] LoadGattServices: Enabling NotifyQueryResp...");
                            await EnableNotifyAsync(chr, NotifyQuery_ValueChanged);
                            // These writes run only if the send-queries characteristic was
                            // enumerated before this one. Otherwise they are skipped, and
                            // InitializeQueryRegistersAsync sends the same two writes later.
                            if (_sendQueries != null)
                            {
                                await WriteBytesAsync(_sendQueries, [0x01, 0x52]);
                                await WriteBytesAsync(_sendQueries, [0x01, 0x53]);
                            }
                            break;
                    }
                }
            }

            GoProLog.Log($"[GoProBle] LoadGattServices: Total {charCount} characteristics enumerated");

            GoProLog.Log("[GoProBle] LoadGattServices: Reading WiFi credentials...");
            // Runs after enumeration so that the credential fields are already assigned.
            await ReadWifiCredentialsAsync();

            // Flags are set only after the credentials are read. A missing characteristic or a
            // failed read still counts as connected, with the credentials left as they were.
            IsConnected = true;
            _device.IsBleConnected = true;
            GoProLog.Log($"[GoProBle] LoadGattServices: SUCCESS — SSID='{_device.WifiSsid}', PassLen={_device.WifiPassword?.Length ?? 0}");
            GoProBleConnected?.Invoke(this, new GoProBleConnectedEventArgs(_device.DeviceName));
            return true;
        }
        catch (Exception ex)
        {
            GoProLog.LogError("[GoProBle] LoadGattServices: EXCEPTION", ex);
            return false;
        }
    }

    async Task EnableNotifyAsync(GattCharacteristic chr, TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> handler)
    {
        // Starts as Unreachable so that a thrown exception counts as failure and the handler is
        // not attached.
        var status = GattCommunicationStatus.Unreachable;
        try
        {
            status = await chr.WriteClientCharacteristicConfigurationDescriptorAsync(
                GattClientCharacteristicConfigurationDescriptorValue.Notify);
        }
        catch (Exception ex)
        {
            GoProLog.LogError($"[GoProBle] EnableNotify: EXCEPTION for {chr.Uuid}", ex);
        }
        GoProLog.Log($"[GoProBle] EnableNotify: {chr.Uuid} → {status}");
        if (status == GattCommunicationStatus.Success)
            chr.ValueChanged += handler;
    }

    /// <summary>
    /// Wraps the bytes in a WinRT buffer and writes them. The write status is not checked, so a
    /// failed write does not stop the caller; only exceptions propagate.
    /// </summary>
    async Task WriteBytesAsync(GattCharacteristic chr, byte[] data)
    {
        var w = new Windows.Storage.Streams.DataWriter();
        w.WriteBytes(data);
        await chr.WriteValueAsync(w.DetachBuffer());
    }

    /// <summary>
    /// Decodes each value as UTF-8 and strips trailing NUL characters; for example, the bytes
    /// 'A','B','C',0,0 become "ABC". A failed read or a missing characteristic leaves the previous
    /// value on the device unchanged.
    /// </summary>
    async Task ReadWifiCredentialsAsync()
    {
        if (_readAPName != null)
        {
            var nameResult = await _readAPName.ReadValueAsync();
            GoProLog.Log($"[GoProBle] ReadWifiCredentials: APName status={nameResult.Status}");
            if (nameResult.Status == GattCommunicationStatus.Success)
            {
                var nameBytes = new byte[nameResult.Value.Length];
                Windows.Storage.Streams.DataReader.FromBuffer(nameResult.Value).ReadBytes(nameBytes);
                _device.WifiSsid = System.Text.Encoding.UTF8.GetString(nameBytes).TrimEnd('\0');
                GoProLog.Log($"[GoProBle] ReadWifiCredentials: SSID='{_device.WifiSsid}'");
            }
        }
        else
        {
            GoProLog.Log("[GoProBle] ReadWifiCredentials: _readAPName is NULL — characteristic not found");
        }

        if (_readAPPass != null)
        {
            var passResult = await _readAPPass.ReadValueAsync();
            GoProLog.Log($"[GoProBle] ReadWifiCredentials: APPass status={passResult.Status}");
            if (passResult.Status == GattCommunicationStatus.Success)
            {
                var passBytes = new byte[passResult.Value.Length];
                Windows.Storage.Streams.DataReader.FromBuffer(passResult.Value).ReadBytes(passBytes);
                _device.WifiPassword = System.Text.Encoding.UTF8.GetString(passBytes).TrimEnd('\0');
                GoProLog.Log($"[GoProBle] ReadWifiCredentials: Password length={_device.WifiPassword?.Length ?? 0}");
            }
        }
        else
        {
            GoProLog.Log("[GoProBle] ReadWifiCredentials: _readAPPass is NULL — characteristic not found");
        }
    }

    /// <summary>
    /// Returns false without writing unless a connection completed and the command characteristic
    /// exists. The last byte of the command is 1 to turn the access point on and 0 to turn it off.
    /// </summary>
    public async Task<bool> ToggleWifiApAsync(bool turnOn)
    {
        if (!IsConnected || _sendCmds == null) return false;
        byte on = (byte)(turnOn ? 0x01 : 0x00);
        try
        {
            var w = new Windows.Storage.Streams.DataWriter();
            w.WriteBytes([0x03, 0x17, 0x01, on]);
            var buf = w.DetachBuffer();
            GoProLog.Log($"[GoProBle] ToggleWifiAp: turnOn={turnOn}");
            var status = await _sendCmds.WriteValueAsync(buf);
            GoProLog.Log($"[GoProBle] ToggleWifiAp: status={status}");
            return status == GattCommunicationStatus.Success;
        }
        catch (ObjectDisposedException)
        {
            GoProLog.Log("[GoProBle] ToggleWifiAp: BLE device disposed, connection lost");
            IsConnected = false;
            return false;
        }
        catch (Exception ex)
        {
            GoProLog.LogError("[GoProBle] ToggleWifiAp: EXCEPTION", ex);
            return false;
        }
    }

    /// <summary>
    /// Only a Disconnected status changes state; other statuses are just logged. It dereferences
    /// _device, so a device must be set before any status change is raised.
    /// </summary>
    void Ble_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
    {
        GoProLog.Log($"[GoProBle] ConnectionStatusChanged: {sender.ConnectionStatus}");
        if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
        {
            IsConnected = false;
            _device.IsBleConnected = false;
            GoProBleDisconnected?.Invoke(this, new GoProBleDisconnectedEventArgs(_device.DeviceName));
        }
    }

    /// <summary>
    /// Re-reads from the camera before returning. Without a prior successful load, both
    /// characteristics are null and the stored values are returned unchanged.
    /// </summary>
    public async Task<(string ssid, string password)> GetWifiCredentialsAsync()
    {
        await ReadWifiCredentialsAsync();
        return (_device.WifiSsid, _device.WifiPassword);
    }

    public Task<bool> EnableGoProWifiAsync()
    {
        return ToggleWifiApAsync(true);
    }

    public Task<bool> DisableGoProWifiAsync()
    {
        return ToggleWifiApAsync(false);
    }
    /// <summary>
    /// Returns false only when the send-queries characteristic was not found. The write statuses
    /// are ignored, so true does not confirm that the camera accepted the writes.
    /// </summary>
    public async Task<bool> InitializeQueryRegistersAsync()
    {
        if (_sendQueries == null) return false;
        await WriteBytesAsync(_sendQueries, [0x01, 0x52]);
        await WriteBytesAsync(_sendQueries, [0x01, 0x53]);
        return true;
    }

    /// <summary>
    /// Passed to EnableNotifyAsync as the targets for the three notification subscriptions.
    /// </summary>
    void NotifyCmds_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args) { }
    void NotifySettings_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args) { }
    void NotifyQuery_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args) { }
}
