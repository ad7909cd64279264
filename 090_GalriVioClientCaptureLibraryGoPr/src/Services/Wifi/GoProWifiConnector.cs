/*
 * Joins this Windows machine to the Wi-Fi network named by a GoProDevice and checks whether that
 * link is up. SetDevice must run before ConnectAsync. ConnectAsync picks and caches an adapter,
 * returns early if the internet profile already reports the camera SSID, and otherwise scans,
 * connects with the optional password and then polls the current SSID through SimpleWifi. Every
 * failure path goes through Fail, which clears IsConnected and raises WifiConnectionFailed. The
 * static helpers query radio state, adapters and visible SSIDs without touching instance state.
 */
using GalriVio.Client.CaptureLibrary.GoProLibrary.Models;
using SimpleWifi;
using System.Runtime.InteropServices;
using Windows.Devices.Radios;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Windows.Security.Credentials;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Wifi
{
    /// <summary>
    /// Manages Wi-Fi connection to GoPro device using Windows WiFiAdapter API.
    /// </summary>
    public class GoProWifiConnector
    {
        // ---------------------------------------------------------
        // Check if Wi-Fi Is On (Async) - Using Radio API
        // ---------------------------------------------------------
        public static async Task<bool> IsWifiOnAsync()
        {
            try
            {
                // Task.Delay with an infinite wait ends only when this 30-second token cancels, so
                // it acts purely as the timeout arm of WhenAny.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var radiosTask = Radio.GetRadiosAsync().AsTask();
                // If the delay wins, the radio query took longer than 30 seconds; radiosTask is
                // left running and the radio is reported as off.
                if (await Task.WhenAny(radiosTask, Task.Delay(Timeout.Infinite, cts.Token)) != radiosTask)
                    return false; // Timeout

                var radios = await radiosTask;
                // Only the first radio of kind WiFi is inspected, so with several Wi-Fi radios the
                // state of the first one decides the result.
                var wifiRadio = radios.FirstOrDefault(r => r.Kind == RadioKind.WiFi);

                if (wifiRadio == null)
                    return false;

                return wifiRadio.State == RadioState.On;
            }
            catch (Exception)
            {
                // Access errors and any other exception, including a faulted radio query rethrown
                // by the await, are reported the same as Wi-Fi being off.
                return false;
            }
        }

        /// <summary>
        /// Cached between calls; set by EnsureWifiAdapterAsync and cleared by ResetAdapter or on a
        /// COMException during selection.
        /// </summary>
        private WiFiAdapter? _adapter = null;
        private GoProDevice? _device;

        public bool IsConnected { get; set; } = false;
        /// <summary>
        /// Compared with NetworkAdapterId.ToString(), the same form GetAvailableAdaptersAsync
        /// returns, so an ID from that list can be stored here directly.
        /// </summary>
        public string? PreferredAdapterId { get; set; }

        public event EventHandler<GoProWifiConnectedEventArgs>? WifiConnected;
        /// <summary>
        /// In the failure event the args carry the failure message where WifiConnected carries the
        /// SSID.
        /// </summary>
        public event EventHandler<GoProWifiConnectedEventArgs>? WifiConnectionFailed;

        public void SetDevice(GoProDevice device)
        {
            _device = device;
        }

        // ---------------------------------------------------------
        // Connect to Wi-Fi (Async) - Using WiFiAdapter API
        // ---------------------------------------------------------
        public async Task<bool> ConnectAsync()
        {
            // The device is checked before the adapter lookup because EnsureWifiAdapterAsync uses
            // its SSID to choose an adapter.
            if (_device is null) return Fail("Device null");
            if (string.IsNullOrWhiteSpace(_device.WifiSsid)) return Fail("SSID missing");

            if (!await EnsureWifiAdapterAsync())
                return Fail("WiFi adapter missing");

            // -------------------------------
            // Check current Wi-Fi using WLAN profile
            // -------------------------------
            var profile = NetworkInformation.GetInternetConnectionProfile();
            // Only the profile Windows reports for internet access is checked; on a match the
            // method returns without scanning and without raising WifiConnected.
            var ssid = profile?.WlanConnectionProfileDetails?.GetConnectedSsid();

            if (ssid?.Equals(_device?.WifiSsid, StringComparison.OrdinalIgnoreCase) == true)
            {
                IsConnected = true;
                _device.IsWifiConnected = true;
                return true;
            }

            // Scanning refreshes NetworkReport, which the search below reads.
            await _adapter!.ScanAsync();

            // Search for the specific Wi-Fi network
            var networks = _adapter.NetworkReport.AvailableNetworks;

            // The SSID match ignores case, and the first entry wins when several access points
            // share the name.
            var network = networks.FirstOrDefault(x =>
                x.Ssid.Equals(_device.WifiSsid, StringComparison.OrdinalIgnoreCase));
            if (network == null)
            {
                return Fail("SSID not found");
            }

            PasswordCredential? credentials = null;
            // An empty or null password leaves credentials null, which is passed on for an open
            // network.
            if (!string.IsNullOrEmpty(_device.WifiPassword))
            {
                credentials = new PasswordCredential { Password = _device.WifiPassword };
            }

            try
            {
                // Automatic reconnection lets Windows rejoin this network later on its own.
                var result = await _adapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, credentials);

                // Any status other than Success is reported with its enum name, for example
                // "ConnectAsync failed: InvalidCredential".
                if (result.ConnectionStatus != WiFiConnectionStatus.Success)
                    return Fail($"ConnectAsync failed: {result.ConnectionStatus}");

            }
            catch (Exception ex)
            {
                return Fail($"WiFi adapter exception: {ex.Message}");
            }

            // -------------------------------
            // Wait for actual connection
            // -------------------------------
            await Task.Delay(2000);

            // After the fixed 2-second pause, WaitUntilConnected polls up to 10 times at 500 ms,
            // so verification can take about 7 seconds in total.
            if (!await WaitUntilConnected())
                return Fail("Failed to verify connection");

            IsConnected = true;
            _device.IsWifiConnected = true;
            // WifiConnected fires only on this path after a fresh connection, not on the earlier
            // already-connected return.
            WifiConnected?.Invoke(this,
                new GoProWifiConnectedEventArgs(_device.WifiSsid, true));

            return true;
        }

        // ---------------------------------------------------------
        // Ensure WiFi Adapter Available
        // ---------------------------------------------------------
        private async Task<bool> EnsureWifiAdapterAsync()
        {
            try
            {
                // A cached adapter is reused without rechecking it; ResetAdapter forces a fresh
                // selection.
                if (_adapter != null)
                    return true;   // cached

                // Request access
                var access = await WiFiAdapter.RequestAccessAsync();
                // Denied access ends selection, and ConnectAsync reports it as "WiFi adapter
                // missing".
                if (access != WiFiAccessStatus.Allowed)
                    return false;

                var adapters = await WiFiAdapter.FindAllAdaptersAsync();
                if (adapters.Count == 0)
                    return false;

                // Pick preferred adapter if specified
                if (!string.IsNullOrEmpty(PreferredAdapterId))
                {
                    // If no adapter has the preferred ID, _adapter stays null and selection falls
                    // through to the SSID search.
                    _adapter = adapters.FirstOrDefault(a =>
                        a.NetworkAdapter.NetworkAdapterId.ToString() == PreferredAdapterId);

                    if (_adapter != null)
                        return true;
                }

                // Try SSID-based selection
                if (!string.IsNullOrEmpty(_device?.WifiSsid))
                {
                    // Adapters are scanned one after another, so selection time grows with the
                    // adapter count; the first adapter that sees the SSID is chosen.
                    foreach (var a in adapters)
                    {
                        await a.ScanAsync();

                        if (a.NetworkReport.AvailableNetworks.Any(n =>
                            n.Ssid.Equals(_device.WifiSsid, StringComparison.OrdinalIgnoreCase)))
                        {
                            _adapter = a;
                            return true;
                        }
                    }
                }

                // Fallback: first adapter
                _adapter = adapters[0];
                // The first adapter is used even though it did not see the SSID; ConnectAsync then
                // scans it again and fails with "SSID not found" if the network is still absent.
                return true;
            }
            catch (COMException)
            {
                // Only COMException is caught here; other exceptions propagate to ConnectAsync's
                // caller.
                _adapter = null;
                return false;
            }
        }



        // ---------------------------------------------------------
        // Wait Until Connected
        // ---------------------------------------------------------
        private async Task<bool> WaitUntilConnected(int retries = 10)
        {
            // With the default of 10 retries, a match on the third poll returns after about 1
            // second, and ten misses return false after about 5 seconds.
            for (int i = 0; i < retries; i++)
            {
                // The SSID comes from the SimpleWifi WLAN access-point list, not from the
                // WiFiAdapter used to connect.
                var ssid = GetCurrentSsid();

                if (ssid != null &&
                    ssid.Equals(_device.WifiSsid, StringComparison.OrdinalIgnoreCase))
                    return true;

                await Task.Delay(500);
            }

            return false;
        }

        // ---------------------------------------------------------
        // Get Available Wi-Fi Adapters (Using WiFiAdapter API)
        // ---------------------------------------------------------
        public static async Task<List<(string adapterId, string friendlyName)>> GetAvailableAdaptersAsync()
        {
            // Denied access yields an empty list rather than an exception.
            var access = await WiFiAdapter.RequestAccessAsync();
            if (access != WiFiAccessStatus.Allowed)
                return new();

            var adapters = await WiFiAdapter.FindAllAdaptersAsync();
            var results = new List<(string adapterId, string friendlyName)>();

            for (int i = 0; i < adapters.Count; i++)
            {
                var adapter = adapters[i];
                string adapterId = adapter.NetworkAdapter.NetworkAdapterId.ToString();
                // The name is index-based, so the second adapter becomes "WiFi Adapter 2" unless a
                // profile name replaces it.
                string friendlyName = $"WiFi Adapter {i + 1}";

                // Try to get a more descriptive name from connected profile
                try
                {
                    // The name of the network the adapter is currently joined to, when there is
                    // one, replaces the generic name.
                    var profile = await adapter.NetworkAdapter.GetConnectedProfileAsync();
                    if (profile != null)
                    {
                        // Use profile name if available, otherwise the generic name
                        friendlyName = profile.ProfileName ?? friendlyName;
                    }
                }
                catch
                {
                    // If we can't get connected profile info, use a generic name
                    friendlyName = $"WiFi Adapter {i + 1}";
                }

                // The ID string is in the form PreferredAdapterId expects.
                results.Add((adapterId, friendlyName));
            }

            return results;
        }

        // ---------------------------------------------------------
        // Get All Wi-Fi SSIDs (WLAN API)
        // ---------------------------------------------------------
        public static List<string> GetAllWifis()
        {
            try
            {
                var wifi = new SimpleWifi.Wifi();
                // Several access points broadcasting one SSID collapse to a single entry; Distinct
                // compares names case-sensitively.
                return wifi.GetAccessPoints()
                    .Where(ap => !string.IsNullOrWhiteSpace(ap.Name))
                    .Select(ap => ap.Name)
                    .Distinct()
                    .ToList();
            }
            catch
            {
                // A WLAN failure yields an empty list, which looks the same as no visible
                // networks.
                return new List<string>();
            }
        }

        // ---------------------------------------------------------
        // Get Current SSID
        // ---------------------------------------------------------
        public static string? GetCurrentSsid()
        {
            try
            {
                var wifi = new SimpleWifi.Wifi();
                // Returns the name of the first connected access point, or null when none is
                // connected or the WLAN query throws.
                var active = wifi.GetAccessPoints().FirstOrDefault(ap => ap.IsConnected);
                return active?.Name;
            }
            catch
            {
                return null;
            }
        }

        // ---------------------------------------------------------
        // Is Wi-Fi Connected to GoPro (WLAN API)
        // ---------------------------------------------------------
        public async Task<bool> IsWifiConnected(GoProDevice _goprodevice)
        {
            var ssid = GetCurrentSsid();

            // Same comparison as WaitUntilConnected, but against the device passed in rather than
            // the one given to SetDevice.
            if (ssid != null &&
                ssid.Equals(_goprodevice.WifiSsid, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        // ---------------------------------------------------------
        // Disconnect from Wi-Fi
        // ---------------------------------------------------------
        public bool Disconnect()
        {
            try
            {
                var internetProfile = NetworkInformation.GetInternetConnectionProfile();

                // Clears the connection flags on this object and on the device; the cached adapter
                // is kept.
                IsConnected = false;
                _device.IsWifiConnected = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        // ---------------------------------------------------------
        // Reconnect to Wi-Fi
        // ---------------------------------------------------------
        public async Task<bool> ReconnectAsync()
        {
            Disconnect();
            // ConnectAsync then runs the full sequence again, reusing the cached adapter.
            await Task.Delay(1000); // Brief delay between disconnect and reconnect
            return await ConnectAsync();
        }

        // ---------------------------------------------------------
        // Get Wi-Fi Connection Status (String Description)
        // ---------------------------------------------------------
        public string GetWifiStatus()
        {
            var currentSsid = GetCurrentSsid();

            // Shows "NULL" when no access point is connected, and an empty expected value when no
            // device is set.
            return $"Connected SSID: {currentSsid ?? "NULL"} | Expected: {_device?.WifiSsid}";
        }

        // ---------------------------------------------------------
        // Reset WiFi Adapter (useful for testing multiple connections)
        // ---------------------------------------------------------
        public void ResetAdapter()
        {
            // The next ConnectAsync repeats access request and adapter selection, including the
            // preferred-ID and SSID checks.
            _adapter = null;
        }

        private bool Fail(string msg)
        {
            // Only IsConnected is cleared; the device flag is left as it was.
            IsConnected = false;
            WifiConnectionFailed?.Invoke(this, new GoProWifiConnectedEventArgs(msg, false));
            // Returning false lets callers write "return Fail(...)" in a single step.
            return false;
        }
    }
}
