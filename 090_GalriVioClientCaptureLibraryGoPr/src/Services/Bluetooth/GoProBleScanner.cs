/*
 * Finds nearby GoPro cameras with a Windows DeviceWatcher and reports each one once through
 * GoProFound. CheckBluetoothAccessAsync is a static pre-check of the adapter, radio access, radio
 * power and app capability, and it returns a pass flag with a user-facing reason. StartScan builds
 * and starts a watcher for association endpoints that match the AQS protocol filter. Its Added
 * callback filters by name and by the _foundDevices id list, and its EnumerationCompleted callback
 * clears IsScanning and raises ScanCompleted. StopScan detaches the handlers and drops the
 * watcher, and StartScan calls it first so only one watcher is held at a time.
 */
using GalriVio.Client.CaptureLibrary.GoProLibrary.Models;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Devices.Bluetooth;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Bluetooth;

/// <summary>
/// Scans for GoPro cameras via BLE (Windows DeviceWatcher)
/// </summary>
public class GoProBleScanner
{
    public event EventHandler<GoProFoundEventArgs>? GoProFound;
    public event EventHandler? ScanCompleted;

    public bool IsScanning { get; private set; }
    
    /// <summary>
    /// Son Bluetooth erişim kontrol sonucu
    /// </summary>
    public string? LastAccessCheckResult { get; private set; }

    /// <summary>
    /// This is non-null from StartScan until StopScan, and only StopScan clears it.
    /// </summary>
    private DeviceWatcher? _watcher;
    
    // Aynı cihazı tekrar göndermemek için
    private readonly List<string> _foundDevices = [];

    /// <summary>
    /// Bluetooth adaptörü, radyosu ve uygulama izinlerini kontrol eder.
    /// StartScan öncesi çağrılmalı.
    /// </summary>
    public static async Task<(bool OK, string Detail)> CheckBluetoothAccessAsync()
    {
        // Each check returns early with a user-facing message; the outer catch turns any
        // unexpected exception into a failed result, so the method never throws.
        try
        {
            // 1) Bluetooth adaptörünü kontrol
            GoProLog.Log("[BleScanner] CheckBluetoothAccess: Getting default adapter...");
            // Adapter presence and LE support are checked before any permission request, so a
            // machine without BLE never reaches a permission prompt.
            var adapter = await BluetoothAdapter.GetDefaultAsync();
            if (adapter == null)
            {
                GoProLog.Log("[BleScanner] CheckBluetoothAccess: No Bluetooth adapter found");
                return (false, "Bu bilgisayarda Bluetooth adaptörü bulunamadı.");
            }

            GoProLog.Log($"[BleScanner] CheckBluetoothAccess: Adapter found — IsLowEnergySupported={adapter.IsLowEnergySupported}, IsCentralRoleSupported={adapter.IsCentralRoleSupported}");

            if (!adapter.IsLowEnergySupported)
            {
                GoProLog.Log("[BleScanner] CheckBluetoothAccess: BLE not supported");
                return (false, "Bluetooth adaptörü BLE (Bluetooth Low Energy) desteklemiyor. GoPro bağlantısı için BLE gereklidir.");
            }

            // 2) Radio (Bluetooth radyosu) izni iste
            GoProLog.Log("[BleScanner] CheckBluetoothAccess: Requesting radio access...");
            // Radio access must be Allowed before the radio object is fetched and its state read;
            // every other status fails here.
            var radioAccess = await Radio.RequestAccessAsync();
            GoProLog.Log($"[BleScanner] CheckBluetoothAccess: RadioAccess={radioAccess}");

            if (radioAccess != RadioAccessStatus.Allowed)
            {
                return (false, $"Bluetooth radyo erişimi reddedildi (Status: {radioAccess}). Windows Ayarları > Gizlilik > Bluetooth'tan uygulamaya izin verin.");
            }

            // 3) Radio durumunu kontrol (Bluetooth açık mı?)
            GoProLog.Log("[BleScanner] CheckBluetoothAccess: Getting radio...");
            var radio = await adapter.GetRadioAsync();
            if (radio == null)
            {
                GoProLog.Log("[BleScanner] CheckBluetoothAccess: Radio is null");
                return (false, "Bluetooth radyosuna erişilemedi.");
            }

            GoProLog.Log($"[BleScanner] CheckBluetoothAccess: RadioState={radio.State}");

            // Bluetooth açık mı kontrol et
            if (radio.State != RadioState.On)
            {
                // Any state other than On fails, so a radio that is present but switched off is
                // reported separately from refused access.
                return (false, $"Bluetooth kapalı (State: {radio.State}). Lütfen Bluetooth'u açın.");
            }

            // 4) Bluetooth app capability izni (uygulama capability'si)
            GoProLog.Log("[BleScanner] CheckBluetoothAccess: Requesting Bluetooth app capability...");
            // The capability check has its own try, so a platform without this API logs the error
            // and falls through to success instead of failing the whole check.
            try
            {
                var btCap = Windows.Security.Authorization.AppCapabilityAccess.AppCapability.Create("bluetooth");
                var accessStatus = btCap.CheckAccess();
                GoProLog.Log($"[BleScanner] CheckBluetoothAccess: AppCapability status={accessStatus}");

                // Only UserPromptRequired shows a prompt; Allowed, and any status not named below,
                // passes without one.
                if (accessStatus == Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.UserPromptRequired)
                {
                    // İlk kez — kullanıcıdan izin iste
                    GoProLog.Log("[BleScanner] CheckBluetoothAccess: Requesting user permission...");
                    var requestResult = await btCap.RequestAccessAsync();
                    GoProLog.Log($"[BleScanner] CheckBluetoothAccess: RequestAccess result={requestResult}");

                    if (requestResult != Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.Allowed)
                    {
                        return (false, $"Bluetooth izni reddedildi (Status: {requestResult}). Windows Ayarları > Gizlilik ve Güvenlik > Bluetooth'tan izin verin.");
                    }
                }
                else if (accessStatus == Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.DeniedBySystem
                      || accessStatus == Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.DeniedByUser)
                {
                    return (false, $"Bluetooth izni verilmemiş (Status: {accessStatus}). Windows Ayarları > Gizlilik ve Güvenlik > Bluetooth'tan uygulamaya izin verin.");
                }
            }
            catch (Exception capEx)
            {
                // AppCapability bazen kullanılamayabilir (Win10 veya paketlenmemiş) — devam et
                GoProLog.Log($"[BleScanner] CheckBluetoothAccess: AppCapability not available — {capEx.GetType().Name}: {capEx.Message}");
            }

            GoProLog.Log("[BleScanner] CheckBluetoothAccess: ALL CHECKS PASSED");
            return (true, "Bluetooth erişimi OK");
        }
        catch (Exception ex)
        {
            GoProLog.LogError("[BleScanner] CheckBluetoothAccess: EXCEPTION", ex);
            return (false, $"Bluetooth erişim kontrolü sırasında hata: {ex.Message}");
        }
    }

    public void StartScan()
    {
        // A second call during a scan does nothing. After EnumerationCompleted, IsScanning is
        // false, so the next call stops the old watcher before building a new one.
        if (IsScanning) return;
        
        StopScan();
        IsScanning = true;
        // Clearing the id list lets a camera reported in an earlier scan be reported again in this
        // one.
        _foundDevices.Clear();
        
        GoProLog.Log("[BleScanner] StartScan: Creating DeviceWatcher for BLE...");
        
        // BLE cihaz watcher'ı oluştur
        string aqsFilter = "System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\"";
        // These extra properties are requested with each result, but the handlers below read only
        // Name, Id and Kind.
        var requestedProperties = new[]
        {
            "System.Devices.Aep.Bluetooth.Le.IsConnectable",
            "System.Devices.Aep.IsConnected"
        };

        _watcher = DeviceInformation.CreateWatcher(
            aqsFilter,
            requestedProperties,
            DeviceInformationKind.AssociationEndpoint);

        // Handlers are attached before Start so no early callback is missed; StopScan removes
        // these same three.
        _watcher.Added += Watcher_Added;
        _watcher.EnumerationCompleted += Watcher_Completed;
        _watcher.Stopped += Watcher_Stopped;
        
        GoProLog.Log("[BleScanner] StartScan: Watcher.Start()...");
        _watcher.Start();
        GoProLog.Log("[BleScanner] StartScan: Watcher started OK");
    }

    public void StopScan()
    {
        if (_watcher == null) return;
        
        GoProLog.Log("[BleScanner] StopScan");
        // The handlers are detached and the reference dropped, so the old watcher no longer raises
        // events here and the next StartScan builds a fresh one.
        _watcher.Stop();
        _watcher.Added -= Watcher_Added;
        _watcher.EnumerationCompleted -= Watcher_Completed;
        _watcher.Stopped -= Watcher_Stopped;
        _watcher = null;
        IsScanning = false;
    }

    private void Watcher_Added(DeviceWatcher sender, DeviceInformation device)
    {
        // Unnamed endpoints are dropped before logging, so only named devices appear in the log.
        if (string.IsNullOrEmpty(device.Name))
            return;

        GoProLog.Log($"[BleScanner] Watcher_Added: '{device.Name}' (Id={device.Id}, Kind={device.Kind})");

        // GoPro Kamera filtresi
        if (!device.Name.Contains("GoPro", StringComparison.OrdinalIgnoreCase))
            return;

        // Zaten eklenmişse atla
        if (_foundDevices.Contains(device.Id))
            return;

        // The name match is case-insensitive and anywhere in the name, so "GoPro 1234" and "my
        // gopro" both pass. Repeats are blocked by id rather than name, so two cameras with the
        // same name are both reported.
        _foundDevices.Add(device.Id);
        GoProLog.Log($"[BleScanner] GOPRO FOUND: '{device.Name}' — Id={device.Id}");
        
        var args = new GoProFoundEventArgs(device.Name, device.Id);
        // GoProFound handlers run on the thread the watcher uses for callbacks, not on the thread
        // that called StartScan.
        GoProFound?.Invoke(this, args);
    }

    private void Watcher_Completed(DeviceWatcher sender, object args)
    {
        GoProLog.Log($"[BleScanner] Watcher_Completed: Found {_foundDevices.Count} GoPro(s)");
        // Only IsScanning is cleared here. The watcher stays running and can still raise Added
        // after ScanCompleted, so StopScan is still needed to release it.
        IsScanning = false;
        ScanCompleted?.Invoke(this, EventArgs.Empty);
    }

    private void Watcher_Stopped(DeviceWatcher sender, object args)
    {
        // Stopped only logs the final status; scanner state is reset in StopScan, not here.
        GoProLog.Log($"[BleScanner] Watcher_Stopped: Status={sender.Status}");
    }
}
