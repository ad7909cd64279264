using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Models;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Bluetooth;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Wifi;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Services;

public class GoProController
{
    private readonly GoProBleConnector _ble;
    private readonly GoProBleScanner _scanner;
    private readonly GoProWifiConnector _wifi;

    private GoProKeepAliveService? _keepAlive;
    private GoProDevice? _device;

    // Controller-level connection state
    private static void FLog(string msg) => GoProLog.Log(msg);
    private GoProConnectionState _connectionState = GoProConnectionState.Disconnected;

    public bool IsBleConnected => _ble.IsConnected;
    public bool IsWifiConnected => _wifi.IsConnected;

    public GoProConnectionState ConnectionState
    {
        get => _connectionState;
        private set => SetConnectionState(value);
    }

    public event EventHandler<GoProConnectionState>? ConnectionStateChanged;

    private void SetConnectionState(GoProConnectionState state)
    {
        // Setting the same state twice raises no event. The event fires on the thread that changes
        // the state, including keep-alive callbacks.
        if (_connectionState == state) return;
        _connectionState = state;
        FLog($"[GoProController] State: {state}");
        ConnectionStateChanged?.Invoke(this, state);
    }

    public event EventHandler<string>? GoProReady;
    public event EventHandler<string>? ConnectionFailed;
    public event EventHandler<string>? ConnectionLost;
    public event EventHandler<string>? ConnectionRestored;

    private readonly HttpClient _http = new();
    // Dedicated client for media download — GoPro can serve multi-MB files.
    private readonly HttpClient _downloadHttp = new() { Timeout = TimeSpan.FromSeconds(60) };

    private readonly List<GoProDevice> _scanResults = new();

    // Serialize ConnectAsync calls to prevent race conditions
    private readonly SemaphoreSlim _connectGate = new(1, 1);

    public GoProController()
    {
        _ble = new GoProBleConnector();
        _wifi = new GoProWifiConnector();
        _scanner = new GoProBleScanner();
    }

    /// <summary>
    /// Preferred WiFi adapter hardware ID. Setting this resets the cached adapter.
    /// Allows choosing between multiple WiFi adapters (e.g. laptop internal vs USB).
    /// </summary>
    public string? PreferredWifiAdapterId
    {
        get => _wifi.PreferredAdapterId;
        set
        {
            // The adapter is reset even when the value is unchanged.
            _wifi.PreferredAdapterId = value;
            _wifi.ResetAdapter();
        }
    }

    private void OnGoProFound(object? sender, GoProFoundEventArgs e)
    {
        // Each found event adds an entry, so a device reported twice appears twice.
        _scanResults.Add(new GoProDevice { DeviceName = e.DeviceName, DeviceId = e.DeviceId });
    }

    private void OnScanCompleted(object? sender, EventArgs e)
    {
        _scanner.StopScan();
    }

    public Task<List<GoProDevice>> ScanAsync()
    {
        var tcs = new TaskCompletionSource<List<GoProDevice>>();
        _scanResults.Clear();

        // Remove any existing subscriptions first to avoid duplicates
        _scanner.GoProFound -= OnGoProFound;
        _scanner.ScanCompleted -= OnScanCompleted;

        // Subscribe via named handlers so we can unsubscribe later
        _scanner.GoProFound += OnGoProFound;
        _scanner.ScanCompleted += onScanCompleted;

        _scanner.StartScan();
        return tcs.Task;

        void onScanCompleted(object? s, EventArgs e)
        {
            _scanner.ScanCompleted -= onScanCompleted;
            _scanner.GoProFound -= OnGoProFound;
            // A copy is returned so that the next ScanAsync clearing _scanResults does not empty a
            // list a caller still holds.
            tcs.TrySetResult(new List<GoProDevice>(_scanResults));
        }
    }

    /// <summary>
    /// This runs synchronously. The async signature only wraps the result.
    /// </summary>
    public async Task<List<string>> GetAllSSids() => GoProWifiConnector.GetAllWifis();

    /// <summary>
    /// Connect to GoPro WiFi only (BLE already connected).
    /// Used when BLE was connected first via ConnectBleAsync.
    /// </summary>
    public async Task<bool> ConnectWifiOnlyAsync(GoProDevice device, bool skipWifiConnect = false, CancellationToken ct = default)
    {
        // This method is not serialized by _connectGate and does not set _device. Unlike
        // ConnectAsync, it lets cancellation and Wi-Fi exceptions reach the caller. With
        // skipWifiConnect it reports Connected without checking Wi-Fi at all.
        FLog($"[GoProController] ConnectWifiOnly: {device.DeviceName}, SSID={device.WifiSsid}, skipWifiConnect={skipWifiConnect}");
        _wifi.SetDevice(device);

        if (!skipWifiConnect)
        {
            ct.ThrowIfCancellationRequested();
            SetConnectionState(GoProConnectionState.ConnectingWifi);
            var wifiOk = await _wifi.ConnectAsync().WaitAsync(ct);
            if (!wifiOk)
            {
                FLog("[GoProController] ConnectWifiOnly: WiFi FAILED");
                SetConnectionState(GoProConnectionState.Error);
                ConnectionFailed?.Invoke(this, "WiFi bağlantısı kurulamadı.");
                return false;
            }
        }

        _ble.SetDevice(device);

        StartKeepAlive(device);

        SetConnectionState(GoProConnectionState.Connected);
        GoProReady?.Invoke(this, "GoPro bağlandı!");
        FLog("[GoProController] ConnectWifiOnly: SUCCESS");
        return true;
    }

    public async Task<bool> ConnectAsync(GoProDevice device, CancellationToken ct = default)
    {
        // Fast path: already connected to this device (atomic check, no lock needed)
        if (_connectionState == GoProConnectionState.Connected && _device?.DeviceId == device.DeviceId)
        {
            FLog("[GoProController] ConnectAsync: Already connected to this device, skipping");
            return true;
        }

        FLog("[GoProController] ConnectAsync: Waiting for gate...");
        // The gate is awaited before the try, so a cancellation while waiting throws to the caller
        // and never reaches the finally. That finally would otherwise release a gate that was
        // never taken.
        await _connectGate.WaitAsync(ct);
        try
        {
            ct.ThrowIfCancellationRequested();
            // Double-check under gate (another caller might have connected while we waited)
            if (_connectionState == GoProConnectionState.Connected && _device?.DeviceId == device.DeviceId)
            {
                FLog("[GoProController] ConnectAsync: Connected while waiting, done");
                return true;
            }

            _device = device;
            FLog("[GoProController] ConnectAsync: Starting for " + device.DeviceName);

            // ===== QUICK PATH: WiFi zaten bağlıysa BLE'ye dokunma =====
            var alreadyOnWifi = await _wifi.IsWifiConnected(device).WaitAsync(ct);
            if (alreadyOnWifi)
            {
                FLog("[GoProController] ConnectAsync: WiFi already connected → KeepAlive");
                _ble.SetDevice(device);
                _wifi.SetDevice(device); // Start wifi sayacı için
                StartKeepAlive(device);
                SetConnectionState(GoProConnectionState.Connected);
                GoProReady?.Invoke(this, "GoPro bağlandı!");
                return true;
            }

            ct.ThrowIfCancellationRequested();
            SetConnectionState(GoProConnectionState.ConnectingBle);
            FLog("[GoProController] ConnectAsync: BLE connecting...");
            var bleOk = await _ble.ConnectAsync(device).WaitAsync(ct);
            if (!bleOk)
            {
                FLog("[GoProController] ConnectAsync: BLE FAILED");
                SetConnectionState(GoProConnectionState.Error);
                ConnectionFailed?.Invoke(this, "BLE bağlantısı kurulamadı.");
                return false;
            }
            FLog("[GoProController] ConnectAsync: BLE OK");

            SetConnectionState(GoProConnectionState.ReadingCredentials);
            FLog("[GoProController] ConnectAsync: Reading WiFi credentials...");
            var (ssid, password) = await _ble.GetWifiCredentialsAsync().WaitAsync(ct);
            // The credentials are stored on the device object so the Wi-Fi connector and
            // keep-alive, which receive the same object, can use them.
            device.WifiSsid = ssid;
            device.WifiPassword = password;
            // Only the password length is logged, never its value.
            FLog($"[GoProController] ConnectAsync: SSID='{ssid}', Pass length={password?.Length ?? 0}");

            // WiFi AP enable — only if needed (AP off after power cycle)
            ct.ThrowIfCancellationRequested();
            var wifiList = GoProWifiConnector.GetAllWifis();
            if (!wifiList.Contains(ssid))
            {
                SetConnectionState(GoProConnectionState.EnablingWifiAp);
                FLog("[GoProController] ConnectAsync: SSID not visible, enabling WiFi AP...");
                var wifiAttempts = 0;
                var apEnabled = false;
                // There are at most three enable attempts. Each failure waits 3 s, and after the
                // first two failures the AP is also toggled off and on, adding 5 s more. Worst
                // case before giving up is about 3+5+3+5+3 = 19 s plus the BLE call times.
                while (wifiAttempts < 3)
                {
                    ct.ThrowIfCancellationRequested();
                    wifiAttempts++;
                    apEnabled = await _ble.EnableGoProWifiAsync().WaitAsync(ct);
                    if (apEnabled)
                    {
                        break;
                    }
                    FLog($"[GoProController] ConnectAsync: WiFi AP enable attempt {wifiAttempts}/3 FAILED, retrying in 3s...");
                    await Task.Delay(3000, ct);
                    // toggle off→on to force stack restart
                    if (_ble.IsConnected && wifiAttempts < 3)
                    {
                        try
                        {
                            await _ble.ToggleWifiApAsync(false).WaitAsync(ct);
                            await Task.Delay(2000, ct);
                            await _ble.ToggleWifiApAsync(true).WaitAsync(ct);
                            await Task.Delay(3000, ct);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception tex)
                        {
                            FLog("[GoProController] ConnectAsync: AP toggle error: " + tex.Message);
                        }
                    }
                }
                if (!apEnabled)
                {
                    FLog("[GoProController] ConnectAsync: WiFi AP enable FAILED after 3 attempts");
                    SetConnectionState(GoProConnectionState.Error);
                    ConnectionFailed?.Invoke(this, "GoPro WiFi hotspot açılamadı.");
                    return false;
                }
                // GoPro WiFi stack restart
                FLog("[GoProController] ConnectAsync: WiFi AP enabled, waiting 3s...");
                // This 3 s settle wait is only taken when the SSID was not visible and the AP had
                // to be enabled.
                await Task.Delay(3000, ct);
            }

            // QueryRegisters AFTER 3s AP wait
            await _ble.InitializeQueryRegistersAsync().WaitAsync(ct);

            _wifi.SetDevice(device);
            // Retry WiFi connection — GoPro sometimes needs a moment after AP enable
            // On each failed attempt: re-toggle GoPro AP to force fresh WiFi stack
            var wifiOk2 = await TryConnectWifiWithRetryAsync(ssid, maxRetries: 3, ct);
            if (!wifiOk2)
            {
                FLog("[GoProController] ConnectAsync: WiFi connect FAILED after retries");
                SetConnectionState(GoProConnectionState.Error);
                ConnectionFailed?.Invoke(this, "WiFi bağlantısı kurulamadı.");
                return false;
            }
            FLog("[GoProController] ConnectAsync: WiFi connected!");

            StartKeepAlive(device);

            SetConnectionState(GoProConnectionState.Connected);
            GoProReady?.Invoke(this, "GoPro bağlandı!");
            FLog("[GoProController] ConnectAsync: COMPLETE — Connected");
            return true;
        }
        catch (OperationCanceledException)
        {
            FLog("[GoProController] ConnectAsync: CANCELLED by caller");
            SetConnectionState(GoProConnectionState.Disconnected);
            return false;
        }
        catch (Exception ex)
        {
            FLog("[GoProController] ConnectAsync: EXCEPTION — " + ex.GetType().Name + ": " + ex.Message);
            SetConnectionState(GoProConnectionState.Error);
            ConnectionFailed?.Invoke(this, "Bağlantı hatası: " + ex.Message);
            return false;
        }
        finally
        {
            // This runs on every exit, including the early returns, so the next ConnectAsync can
            // enter.
            _connectGate.Release();
        }
    }

    /// <summary>
    /// Try WiFi connection, with GoPro AP re-toggle before each retry.
    /// </summary>
private async Task<bool> TryConnectWifiWithRetryAsync(string ssid, int maxRetries = 3, CancellationToken ct = default)
    {
        var attempt = 0;
        while (attempt < maxRetries)
        {
            ct.ThrowIfCancellationRequested();
            SetConnectionState(GoProConnectionState.ConnectingWifi);
            FLog($"[GoProController] WiFi connect attempt {attempt + 1}/{maxRetries} to '{ssid}'...");
            try
            {
                var result = await _wifi.ConnectAsync().WaitAsync(ct);
                if (result)
                {
                    FLog($"[GoProController] WiFi connect attempt {attempt + 1}: SUCCESS");
                    return true;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancel → bubble up, do NOT retry
                throw;
            }
            catch (Exception ex)
            {
                FLog($"[GoProController] WiFi connect attempt {attempt + 1}: EXCEPTION — {ex.GetType().Name}: {ex.Message}");
            }
            // Before retry: re-toggle GoPro WiFi AP to force fresh WiFi stack
            if (attempt < maxRetries - 1)
            {
                FLog($"[GoProController] WiFi connect failed, toggling AP and retrying in 4s...");
                if (_ble.IsConnected)
                {
                    SetConnectionState(GoProConnectionState.EnablingWifiAp);
                    // Toggle failures are not caught in this method. They leave the retry loop and
                    // reach the caller's exception handler.
                    await _ble.ToggleWifiApAsync(false).WaitAsync(ct);
                    await Task.Delay(2000, ct);
                    await _ble.ToggleWifiApAsync(true).WaitAsync(ct);
                    await Task.Delay(3000, ct);
                }
                else
                {
                    await Task.Delay(3000, ct);
                }
                // The cached adapter is dropped so the next attempt scans again.
                _wifi.ResetAdapter(); // Force re-scan for new SSID
            }
            attempt++;
        }
        return false;
    }

    private void StartKeepAlive(GoProDevice device)
    {
        // Detach events from old instance to prevent double-firing
        if (_keepAlive != null)
        {
            _keepAlive.ConnectionLost    -= OnKeepAliveConnectionLost;
            _keepAlive.ConnectionRestored -= OnKeepAliveConnectionRestored;
            _keepAlive.ReconnectFailed   -= OnKeepAliveReconnectFailed;
            _keepAlive.Stop();
        }

        _keepAlive = new GoProKeepAliveService(device, _wifi, _ble);
        _keepAlive.ConnectionLost    += OnKeepAliveConnectionLost;
        _keepAlive.ConnectionRestored += OnKeepAliveConnectionRestored;
        _keepAlive.ReconnectFailed   += OnKeepAliveReconnectFailed;
        _keepAlive.Start();
    }

    private void OnKeepAliveConnectionLost(object? sender, EventArgs e)
    {
        SetConnectionState(GoProConnectionState.WifiLost);
        ConnectionLost?.Invoke(this, "Bağlantı kayboldu!");
    }

    private void OnKeepAliveConnectionRestored(object? sender, EventArgs e)
    {
        SetConnectionState(GoProConnectionState.Connected);
        ConnectionRestored?.Invoke(this, "Bağlantı geri geldi!");
    }

    private void OnKeepAliveReconnectFailed(object? sender, EventArgs e)
    {
        SetConnectionState(GoProConnectionState.WifiLost);
        ConnectionLost?.Invoke(this, "GoPro bağlantısı kesildi. Arka planda yeniden bağlanma deneniyor...");
    }

    private string BaseUrl => GoProAddress.Http("http://10.5.5.9/gp/gpControl");

    public void PauseKeepAlive() => _keepAlive?.Pause();
    public void ResumeKeepAlive() => _keepAlive?.Resume();

    /// <summary>
    /// Only the keep-alive and the state are cleared; BLE and Wi-Fi are not torn down here. _device
    /// stays set, but ConnectAsync's fast path also requires Connected, so the next connect runs in
    /// full.
    /// </summary>
    public void Disconnect()
    {
        // Detach events BEFORE stop to prevent re-entry
        if (_keepAlive != null)
        {
            _keepAlive.ConnectionLost    -= OnKeepAliveConnectionLost;
            _keepAlive.ConnectionRestored -= OnKeepAliveConnectionRestored;
            _keepAlive.ReconnectFailed   -= OnKeepAliveReconnectFailed;
            _keepAlive.Stop();
            _keepAlive = null;
        }

        SetConnectionState(GoProConnectionState.Disconnected);
    }

    /// <summary>
    /// Any exception, including the client's default 100 s timeout, is logged and returned as
    /// false.
    /// </summary>
    private async Task<bool> SendHttp(string cmd)
    {
        try
        {
            var url = $"{BaseUrl}/{cmd}";
            var res = await _http.GetAsync(url);
            if (!res.IsSuccessStatusCode)
            {
                var body = await res.Content.ReadAsStringAsync();
                FLog($"[GoProHttp] FAIL {cmd} → {(int)res.StatusCode} {res.ReasonPhrase} | Body: {body}");
            }
            return res.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            FLog($"[GoProHttp] EXCEPTION {cmd} → {ex.GetType().Name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Fires an HTTP command without waiting for the response.
    /// GoPro often returns an empty/error body on success (breaks JSON parsing),
    /// and it doesn't confirm the command was executed anyway.
    /// </summary>
    private async Task SendHttpFireAndForget(string cmd)
    {
        try
        {
            var url = $"{BaseUrl}/{cmd}";
            // After 2 s the request is abandoned and only logged as sent. No failure reaches the
            // caller.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            var res = await _http.GetAsync(url, cts.Token);
            if (!res.IsSuccessStatusCode)
            {
                var body = await res.Content.ReadAsStringAsync();
                FLog($"[GoProHttp] FAIL {cmd} → {(int)res.StatusCode} {res.ReasonPhrase} | Body: {body}");
            }
            // Do NOT parse response — GoPro returns empty body on success which breaks JSON parsing
        }
        catch (OperationCanceledException)
        {
            FLog($"[GoProHttp] TIMEOUT {cmd} → sent (fire-and-forget)");
        }
        catch (Exception ex)
        {
            FLog($"[GoProHttp] EXCEPTION {cmd} → {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns null if the camera did not respond (unreachable).
    /// </summary>
    private async Task<(bool Busy, bool Encoding)?> GetBusyStatusAsync()
    {
        try
        {
            // /gp/gpControl/status gives busy+encoding in one shot
            var url = $"{BaseUrl}/status";
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var res = await _http.GetAsync(url, cts.Token);
            if (!res.IsSuccessStatusCode) return null;
            var json = await res.Content.ReadAsStringAsync();
            var doc = JsonDocument.Parse(json);
            var status = doc.RootElement.GetProperty("status");
            var busy = status.GetProperty("8").GetInt32() != 0;
            var encoding = status.GetProperty("10").GetInt32() != 0;
            return (busy, encoding);
        }
        catch { return null; }
    }

    /// <summary>
    /// Waits until the camera confirms encoding=0 and busy=0 via /gp/gpControl/status.
    /// Use after sending a stop command to ensure the file is fully closed before
    /// the caller proceeds (e.g. fetching media list).
    /// Times out gracefully — camera may restart streaming.
    /// </summary>
    private async Task WaitUntilReadyAsync(int timeoutSeconds = 20)
    {
        // The first poll comes 2 s after the call. The loop checks elapsed time only at the top,
        // and each pass can take a 5 s request plus a 2 s delay, so with 20 s the method can run
        // for about 2 + 20 + 7 s. It returns normally on timeout.
        await Task.Delay(2000);
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (sw.Elapsed.TotalSeconds < timeoutSeconds)
        {
            var status = await GetBusyStatusAsync();
            if (status.HasValue)
            {
                FLog($"[GoProHttp] Poll: Busy={status.Value.Busy} Encoding={status.Value.Encoding}");
                if (!status.Value.Busy && !status.Value.Encoding)
                    return;
            }
            else
            {
                FLog("[GoProHttp] Poll: No response");
            }
            await Task.Delay(2000);
        }
        FLog($"[GoProHttp] WaitUntilReady TIMEOUT after {timeoutSeconds}s");
    }

    public async Task<bool> StartVideoAsync()
    {
        // Fire-and-forget: GoPro resets TCP on video start, controller must not
        // wait for the HTTP response (it gets dropped/empty).
        await SendHttpFireAndForget("command/shutter?p=1");
        // This always returns true. Whether the command arrived is not checked.
        return true;
    }

    /// <summary>
    /// Stops a video and waits until the camera confirms it's fully idle.
    /// Polls encoding + busy status — returns as soon as both are 0.
    /// </summary>
    public async Task StopVideoAsync()
    {
        // Five stop commands are sent 500 ms apart. Each send can take up to its 2 s timeout, so
        // this loop can take up to 5×2 + 4×0.5 = 12 s before polling starts.
        for (int i = 1; i <= 5; i++)
        {
            await SendHttpFireAndForget("command/shutter?p=0");
            FLog($"[GoProHttp] Stop attempt {i}/5 sent");
            if (i < 5) await Task.Delay(500);
        }
        await WaitUntilReadyAsync(timeoutSeconds: 20);
    }

    public async Task ChangeMode(bool isVideo)
    {
        if (isVideo)
            await SendHttp("command/mode?p=0");
        else if (isVideo == false)
            await SendHttp("command/mode?p=1,0");
    }

    public async Task<bool> TakePhotoAsync()
    {
        // This sends the same shutter command as StartVideoAsync, but waits for the response and
        // returns its success flag.
        return await SendHttp("command/shutter?p=1");
    }

    // --- APP-1: Preview Streaming ---

    /// <summary>
    /// Starts the GoPro RTSP/preview stream pipeline.
    /// On Hero 12, preview stream does NOT start by itself — this explicit
    /// command is needed before the camera will output preview frames.
    /// </summary>
    public async Task<bool> StartPreviewStreamAsync()
    {
        try
        {
            FLog("[GoProController] StartPreviewStream: Sending gpStream restart...");
            var url = GoProAddress.Http("http://10.5.5.9/gp/gpControl/execute?p1=gpStream&c1=restart");
            var res = await _http.GetAsync(url);
            var body = await res.Content.ReadAsStringAsync();
            FLog($"[GoProController] StartPreviewStream: {res.StatusCode} — {body}");
            return res.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            FLog($"[GoProController] StartPreviewStream: FAILED — {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Stops the GoPro RTSP/preview stream pipeline.
    /// </summary>
    public async Task<bool> StopPreviewStreamAsync()
    {
        try
        {
            FLog("[GoProController] StopPreviewStream: Sending gpStream stop...");
            var url = GoProAddress.Http("http://10.5.5.9/gp/gpControl/execute?p1=gpStream&c1=stop");
            var res = await _http.GetAsync(url);
            FLog($"[GoProController] StopPreviewStream: {res.StatusCode}");
            return res.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            FLog($"[GoProController] StopPreviewStream: FAILED — {ex.Message}");
            return false;
        }
    }

    // --- Media List & Download (OpenGoPro) ---

    /// <summary>
    /// Fetches the camera's media list (folders + files with creation timestamps).
    /// Uses GET /gopro/media/list. Returns null if the list could not be fetched.
    /// </summary>
    public Task<string?> GetMediaListAsync()
        => GetMediaListAsync(maxAttempts: 3, ct: default);

    /// <summary>
    /// GetMediaListAsync with retry + exponential backoff.
    /// Handles GoPro Go/Hero 12's 1-3s stream restart window that drops HTTP
    /// connections mid-flight.
    /// Respects WifiLost: waits up to 30s for connection to restore before each attempt.
    /// </summary>
    public async Task<string?> GetMediaListAsync(int maxAttempts, CancellationToken ct)
    {
        var url = GoProAddress.Http("http://10.5.5.9:8080/gopro/media/list");
        var delayMs = 1000;

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            if (ct.IsCancellationRequested) return null;

            // Wait for connection to restore before attempting
            if (_connectionState == GoProConnectionState.WifiLost)
            {
                FLog($"[GoProController] GetMediaList attempt {attempt}: WifiLost — waiting up to 30s...");
                // This returns on timeout as well as on restore, and the attempt goes ahead either
                // way.
                await WaitForConnectionAsync(30_000, ct).ConfigureAwait(false);
            }

            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var result = await _http.GetStringAsync(url, ct).ConfigureAwait(false);
                sw.Stop();
                FLog($"[GoProController] GetMediaList attempt {attempt}: SUCCESS ({result?.Length ?? 0}B in {sw.ElapsedMilliseconds}ms)");
                return result;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return null;
            }
            catch (Exception ex)
            {
                sw.Stop();
                FLog($"[GoProController] GetMediaList attempt {attempt}: FAIL — {ex.GetType().Name}: {ex.Message} ({sw.ElapsedMilliseconds}ms)");
            }

            if (attempt < maxAttempts)
            {
                try { await Task.Delay(delayMs, ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { return null; }
                // The backoff doubles and is capped at 8 s. With the default 3 attempts the delays
                // are 1 s and 2 s. Each attempt may also wait up to 30 s for WifiLost and up to
                // the client's 100 s default timeout.
                delayMs = Math.Min(delayMs * 2, 8000);
            }
        }
        return null;
    }

    /// <summary>
    /// Downloads a single media file from the camera as raw bytes.
    /// URL format: http://10.5.5.9:8080/videos/DCIM/{folder}/{file}
    /// </summary>
    public Task<byte[]?> DownloadMediaAsync(string folder, string file)
        => DownloadMediaAsync(folder, file, progress: null, maxAttempts: 5, ct: default);

    /// <summary>
    /// Download with exponential-backoff retry. progress reports each
    /// attempt (success or fail) with elapsed ms, so the UI can show
    /// "Download başarısız, yeniden deneniyor (3/5)".
    /// </summary>
    public async Task<byte[]?> DownloadMediaAsync(
        string folder,
        string file,
        IProgress<DownloadAttempt>? progress,
        int maxAttempts,
        CancellationToken ct)
    {
        if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(file))
        {
            FLog("[GoProController] DownloadMedia: folder or filename is null/empty — abort");
            return null;
        }
        var url = GoProAddress.Http($"http://10.5.5.9:8080/videos/DCIM/{folder}/{file}");
        // maxAttempts <= 0 = grenzenlos (bis zum Abbruch/Erfolg).
        var unbounded = maxAttempts <= 0;
        var delayMs = 1000;

        var attempt = 0;
        while (!ct.IsCancellationRequested && (unbounded || attempt < maxAttempts))
        {
            attempt++;

            // Bağlantı kopmuşsa GoPro WiFi'nin geri gelmesini bekle.
            if (_connectionState == GoProConnectionState.WifiLost)
            {
                FLog($"[GoProController] DownloadMedia attempt {attempt}: WifiLost — waiting up to 30s for restore...");
                await WaitForConnectionAsync(30_000, ct).ConfigureAwait(false);
            }

            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                FLog($"[GoProController] DownloadMedia attempt {attempt}{(unbounded ? "" : "/" + maxAttempts)}: GET {file}");
                using var res = await _downloadHttp.GetAsync(url,
                    HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
                var status = (int)res.StatusCode;
                if (!res.IsSuccessStatusCode)
                {
                    sw.Stop();
                    FLog($"[GoProController] DownloadMedia attempt {attempt}: HTTP {status} ({sw.ElapsedMilliseconds}ms)");
                    progress?.Report(new DownloadAttempt(attempt, false, $"HTTP {status}", sw.ElapsedMilliseconds, status));
                }
                else
                {
                    // The whole file is buffered in memory before it is returned.
                    var bytes = await res.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                    sw.Stop();
                    FLog($"[GoProController] DownloadMedia attempt {attempt}: SUCCESS — {bytes.Length / 1024}KB in {sw.ElapsedMilliseconds}ms");
                    progress?.Report(new DownloadAttempt(attempt, true, null, sw.ElapsedMilliseconds, status));
                    return bytes;
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                sw.Stop();
                FLog($"[GoProController] DownloadMedia attempt {attempt}: CANCELLED ({sw.ElapsedMilliseconds}ms)");
                return null;
            }
            catch (Exception ex)
            {
                sw.Stop();
                var msg = ex.GetType().Name + ": " + ex.Message;
                FLog($"[GoProController] DownloadMedia attempt {attempt}: FAIL — {msg} ({sw.ElapsedMilliseconds}ms)");
                // Exception failures carry no HTTP status, so HttpStatus stays null. Non-success
                // responses report the code.
                progress?.Report(new DownloadAttempt(attempt, false, msg, sw.ElapsedMilliseconds));
            }

            if (unbounded || attempt < maxAttempts)
            {
                try { await Task.Delay(delayMs, ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { return null; }
                delayMs = Math.Min(delayMs * 2, 16000);
            }
        }

        return null;
    }

    /// <summary>
    /// HttpStatus is null when the attempt failed with an exception rather than with a response.
    /// </summary>
    public sealed record DownloadAttempt(int AttemptNumber, bool Success, string? Error, long ElapsedMs, int? HttpStatus = null);

    /// <summary>
    /// Parses the media list JSON and returns the last available file (folder, filename) for download.
    /// Respects WifiLost via GetMediaListAsync, which retries up to maxAttempts.
    /// Returns clean null if list unavailable.
    /// </summary>
    public async Task<(string? Folder, string? File)> GetLastFileAsync(
        int maxAttempts = 3, CancellationToken ct = default,
        Func<string, bool>? accept = null, Func<string, bool>? preferFolder = null)
    {
        // accept: kartta artık fotoğraf+video+GPS çiftleri var; son dosyayı bulurken
        // yan dosyalar (.JPG/.GPX) sona gelip "son dosya" sayılmasın diye türe göre süzülür.
        // preferFolder: eşleşen klasörler önce taranır.
        var list = await GetMediaListAsync(maxAttempts, ct).ConfigureAwait(false);
        // An unreachable camera, an empty card, a missing "media" property and no file passing
        // accept all return (null, null), so callers cannot tell them apart.
        if (list is null) return (null, null);

        try
        {
            using var doc = JsonDocument.Parse(list);
            var mediaArr = doc.RootElement.GetProperty("media");

            if (mediaArr.GetArrayLength() == 0)
                return (null, null);

            // son klasör+dosya: klasörler ada göre sıralı, iç dosyalar da sırada.
            var ordnerList = mediaArr.EnumerateArray()
                .Select(dir => (Folder: dir.TryGetProperty("d", out var d) ? d.GetString() : null, Dir: dir))
                .Where(option => !string.IsNullOrEmpty(option.Folder))
                .OrderBy(option => preferFolder is not null && preferFolder(option.Folder!) ? 1 : 0)
                .ThenBy(option => option.Folder, StringComparer.OrdinalIgnoreCase)
                .ToList();

            for (var fi = ordnerList.Count - 1; fi >= 0; fi--)
            {
                if (ordnerList[fi].Dir.TryGetProperty("fs", out var fs))
                {
                    // Files are walked from the last array element backwards in the order the
                    // camera returned them, with no sorting. The first name that passes accept is
                    // the one returned.
                    for (var di = fs.GetArrayLength() - 1; di >= 0; di--)
                    {
                        var name = fs[di].TryGetProperty("n", out var nameProp)
                            ? nameProp.GetString()
                            : null;
                        if (string.IsNullOrEmpty(name)) continue;

                        if (accept is not null)
                        {
                            if (!accept(name)) continue;
                        }

                        return (ordnerList[fi].Folder, name);
                    }
                }
            }
            // accept verilmişse ve buraya düştüysek: karttaki TÜM dosyalar beklenen
            // türden farklı.
            if (accept is not null)
            {
                FLog("[GoProController] GetLastFile: kartta beklenen türde dosya YOK (süzgeç hepsini eledi)");
            }

        }
        catch (Exception ex)
        {
            FLog("[GoProController] GetLastFile: parse failed — " + ex.GetType().Name + ": " + ex.Message);
        }

        return (null, null);
    }

    /// <summary>
    /// GoPro'nun HTTP ucu (10.5.5.9:8080) gerçekten yanıt veriyor mu?
    /// GET /gopro/camera/keep_alive, 3 sn timeout; timeout/exception = false.
    /// </summary>
    public async Task<bool> ProbeAsync(CancellationToken ct = default)
    {
        try
        {
            // A separate client gives the probe its own 3 s timeout without touching the shared
            // clients. Timeout, cancellation and any exception all return false.
            using var probeHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
            var res = await probeHttp
                .GetAsync(GoProAddress.Http("http://10.5.5.9:8080/gopro/camera/keep_alive"), ct)
                .ConfigureAwait(false);
            var ok = res.IsSuccessStatusCode;
            FLog("[GoProController] Probe: " + (ok ? "OK" : $"HTTP {(int)res.StatusCode}"));
            return ok;
        }
        catch (Exception ex)
        {
            FLog("[GoProController] Probe: FAIL — " + ex.GetType().Name + ": " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Force immediate WiFi + BLE reconnect through the keep-alive service, e.g. on
    /// capture failure to prevent stale-state cascade.
    /// </summary>
    public Task<bool> ForceReconnectAsync(CancellationToken ct = default)
    {
        // This is false when nothing has connected yet or after Disconnect, since both leave no
        // keep-alive service.
        if (_keepAlive == null)
        {
            FLog("[GoProController] ForceReconnect: no keep-alive service available");
            return Task.FromResult(false);
        }
        return _keepAlive.ForceReconnectAsync(ct);
    }

    /// <summary>
    /// Waits up to timeoutMs for WifiLost -> Connected.
    /// Returns on restore, timeout or cancellation.
    /// </summary>
    private async Task WaitForConnectionAsync(int timeoutMs, CancellationToken ct)
    {
        // The wait never throws. Timeout and cancellation complete it with false, restore
        // completes it with true, and the result is discarded. Only the ConnectionRestored event
        // ends it early.
        if (_connectionState == GoProConnectionState.Connected) return;
        // Continuations run asynchronously so the awaiting code does not run inside the
        // ConnectionRestored invocation or the cancellation callback.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler<string>? onRestored = null;
        onRestored = (_, __) =>
        {
            tcs.TrySetResult(true);
            ConnectionRestored -= onRestored;
        };
        // The handler is subscribed before the registration is made. If the token is already
        // cancelled, the callback runs during Register and can still remove the handler. Removing
        // it twice is harmless.
        ConnectionRestored += onRestored;
        using var timeoutCts = new CancellationTokenSource(timeoutMs);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        using var registration = linked.Token.Register(() =>
        {
            tcs.TrySetResult(false);
            ConnectionRestored -= onRestored;
        });
        await tcs.Task.ConfigureAwait(false);
    }

    public Task WaitForCaptureReadyAsync(int timeoutSeconds = 20) => WaitUntilReadyAsync(timeoutSeconds);
}
