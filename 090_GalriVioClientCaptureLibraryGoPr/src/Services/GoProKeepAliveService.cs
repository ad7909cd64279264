using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Models;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Bluetooth;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Wifi;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Services;

/// <summary>
/// Background heartbeat service for GoPro connection monitoring + recovery.
///
/// Keep-alive (every 2s):
///   GET http://10.5.5.9:8080/gopro/camera/keep_alive
///
/// On disconnect, runs two-phase recovery:
///   Phase 1 — Fast (3 attempts):
///             BLE AP toggle (off/wait/on) + wifi.ConnectAsync(), then keep-alive verify.
///             Returns as soon as GoPro health is confirmed; else falls through.
///   Phase 2 — Persistent polling every 10s until cancelled: WiFi scan, reconnect
///             when the GoPro SSID is visible, otherwise BLE reconnect / AP toggle.
///
/// ForceReconnectAsync behavior:
///   - First calls SendKeepAliveAsync (direct path).
///   - If healthy → returns true immediately.
///   - If an internal reconnect is already in progress → awaits
///     ConnectionRestored with the supplied CT, up to 45s via a linked cts.
///   - Otherwise sets _isReconnecting=true and runs Phase 1 directly.
///
/// Stop() is intended to be called during user-initiated shutdown only.
///
/// Events:
///   ConnectionLost     — GoPro keep-alive stopped responding
///   ConnectionRestored — WiFi reconnected and keep-alive resumed
///   ReconnectFailed    — Phase 1 failed; persistent polling continues
/// </summary>
public class GoProKeepAliveService
{
    private readonly HttpClient _client;
    private readonly GoProWifiConnector _wifi;
    private readonly GoProBleConnector _ble;
    private readonly GoProDevice _device;
    private CancellationTokenSource? _cts;

    private volatile bool _isReconnecting;
    private volatile bool _lastKeepAliveOk;
    private volatile bool _hasReportedLost;
    private volatile bool _paused;

    public bool IsHealthy => _lastKeepAliveOk;

    /// <summary>
    /// Fires when GoPro connection is lost (keep-alive failure).
    /// </summary>
    public event EventHandler? ConnectionLost;

    /// <summary>
    /// Fires when WiFi is reconnected and GoPro keep-alive succeeds.
    /// </summary>
    public event EventHandler? ConnectionRestored;

    /// <summary>
    /// Fires when the fast reconnect phase fails; persistent polling continues afterwards.
    /// </summary>
    public event EventHandler? ReconnectFailed;

    public GoProKeepAliveService(
            GoProDevice device,
            GoProWifiConnector wifiConnector,
            GoProBleConnector bleConnector)
    {
        _device = device;
        _wifi = wifiConnector;
        _ble = bleConnector;
        // The 3s timeout bounds each probe, so a normal loop pass takes at most about 5s including
        // the 2s delay.
        _client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
    }

    /// <summary>
    /// Starts the periodic keep-alive loop in a background thread.
    /// </summary>
    public void Start()
    {
        // Repeated Start calls while running are ignored. After Stop, a fresh source is created.
        if (_cts is not null) return;

        _cts = new CancellationTokenSource();

        // Fire-and-forget long running task
        _ = Task.Run(() => LoopAsync(_cts.Token));
    }

    /// <summary>
    /// Stops the keep-alive loop. Should be disposed when capture/session ends.
    /// </summary>
    public void Stop()
    {
        if (_cts is null) return;

        _cts.Cancel();
        _cts.Dispose();
        _cts = null;
    }

    /// <summary>
    /// Suppresses keepalive sends without stopping the loop.
    /// Used during blocking operations like video download.
    /// </summary>
    public void Pause() => _paused = true;

    /// <summary>
    /// Resumes normal keepalive sends after a Pause().
    /// </summary>
    public void Resume() => _paused = false;

    /// <summary>
    /// Main loop: Sends keep_alive every 2 seconds.
    /// On failure, checks WiFi state and fires ConnectionLost/ConnectionRestored.
    /// </summary>
    private async Task LoopAsync(CancellationToken token)
    {
        var errorCount = 0;

        while (!token.IsCancellationRequested)
        {
            if (_paused)
            {
                // While paused, no probes run, so IsHealthy keeps its last value and no loss is
                // detected.
                await Task.Delay(500, token);
                continue;
            }

            try
            {
                var success = await SendKeepAliveAsync();
                if (!success)
                {
                    // Exact, case-sensitive comparison, unlike CheckCurrentSsidMatch.
                    _wifi.IsConnected = GoProWifiConnector.GetCurrentSsid() == _device.WifiSsid;

                    // SSID mismatch starts recovery at once. With the SSID still matching,
                    // recovery starts only on the sixth straight failure: errorCount goes 0→5 over
                    // five failures, and the sixth sees 5 > 4.
                    if (!_wifi.IsConnected || errorCount > 4)
                    {
                        _device.IsWifiConnected = false;

                        // ConnectionLost fires once per outage. The flag is cleared only by a
                        // successful heartbeat or OnReconnected, which then raise
                        // ConnectionRestored.
                        if (!_hasReportedLost)
                        {
                            _hasReportedLost = true;
                            ConnectionLost?.Invoke(this, EventArgs.Empty);
                        }

                        // Attempt in-loop reconnection
                        await TryReconnectAsync(token);
                        // After recovery returns, a link that still fails with the SSID matching
                        // needs six fresh failures before recovery runs again.
                        errorCount = 0;
                    }
                    else
                        errorCount++;
                }
                else
                {
                    _device.IsWifiConnected = true;

                    if (_hasReportedLost)
                    {
                        _hasReportedLost = false;
                        ConnectionRestored?.Invoke(this, EventArgs.Empty);
                    }

                    errorCount = 0;
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
                _device.IsWifiConnected = false;

                if (!_hasReportedLost)
                {
                    _hasReportedLost = true;
                    ConnectionLost?.Invoke(this, EventArgs.Empty);
                }

                await TryReconnectAsync(token);
                errorCount = 0;
            }

            try
            {
                await Task.Delay(2000, token);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Sends keep_alive signal to GoPro to prevent soft-sleep and verify connectivity.
    /// </summary>
    private async Task<bool> SendKeepAliveAsync()
    {
        try
        {
            var url = GoProAddress.Http("http://10.5.5.9:8080/gopro/camera/keep_alive");
            // Any non-2xx status counts as failure. Exceptions, including the 3s timeout, land in
            // the catch and return false.
            var response = await _client.GetAsync(url);
            var ok = response.IsSuccessStatusCode;
            // Every caller, including the recovery paths, updates this, so IsHealthy reflects the
            // most recent probe from any path.
            _lastKeepAliveOk = ok;
            return ok;
        }
        catch
        {
            _lastKeepAliveOk = false;
            return false;
        }
    }

    /// <summary>
    /// Attempts internal WiFi reconnection when keep-alive fails.
    /// </summary>
    private async Task TryReconnectAsync(CancellationToken token)
    {
        if (_isReconnecting) return;
        _isReconnecting = true;

        try
        {
            // 0. Ensure WiFi adapter is ON before any connection attempts
            if (!await GoProWifiConnector.IsWifiOnAsync())
            {
                GoProLog.Log("[KeepAlive] WiFi adapter off, waiting...");
                // Waits in 5s steps with no limit until the adapter is on. Cancellation throws out
                // to the OperationCanceledException handler below.
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(5000, token);
                    if (await GoProWifiConnector.IsWifiOnAsync())
                        break;
                }
            }

            // 1. Phase 1 — Fast reconnect (3 attempts)
            if (await ExecutePhase1Async(token))
            {
                OnReconnected();
                return;
            }

            // 2. Phase 2 — Persistent polling until cancelled.
            GoProLog.Log("[KeepAlive] Phase 1 failed. Entering Phase 2 (persistent polling)...");
            // Raised once per TryReconnectAsync call, not per Phase 2 iteration.
            ReconnectFailed?.Invoke(this, EventArgs.Empty);

            var phase2Iteration = 0;
            while (!token.IsCancellationRequested)
            {
                // The delay comes first, so every iteration, including the first, starts 10s after
                // the previous one.
                await Task.Delay(10000, token);
                phase2Iteration++;

                GoProLog.Log($"[KeepAlive] Phase 2 iteration {phase2Iteration}: BLE={_ble.IsConnected}, checking...");

                // continue still counts the iteration, so the every-third BLE schedule keeps
                // advancing while the adapter is off.
                if (!await GoProWifiConnector.IsWifiOnAsync())
                {
                    GoProLog.Log("[KeepAlive] Phase 2: WiFi adapter off, waiting...");
                    continue;
                }

                // The keep-alive is sent only when already on the GoPro SSID.
                if (CheckCurrentSsidMatch() && await SendKeepAliveAsync())
                {
                    GoProLog.Log("[KeepAlive] Phase 2: GoPro responded to keep-alive!");
                    OnReconnected();
                    return;
                }

                try
                {
                    var visible = GoProWifiConnector.GetAllWifis();
                    if (visible?.Contains(_device.WifiSsid) == true)
                    {
                        GoProLog.Log($"[KeepAlive] Phase 2: GoPro SSID '{_device.WifiSsid}' detected! Attempting reconnect...");
                        if (await _wifi.ConnectAsync())
                        {
                            await Task.Delay(2000, token);
                            if (await SendKeepAliveAsync())
                            {
                                GoProLog.Log("[KeepAlive] Phase 2: Reconnected successfully!");
                                OnReconnected();
                                return;
                            }
                        }

                        // The SSID is visible but joining or the probe failed, so cycle the
                        // camera's AP over BLE and retry once.
                        if (_ble.IsConnected)
                        {
                            try
                            {
                                await _ble.ToggleWifiApAsync(false);
                                await Task.Delay(3000, token);
                                await _ble.ToggleWifiApAsync(true);
                                await Task.Delay(4000, token);

                                if (await _wifi.ConnectAsync())
                                {
                                    await Task.Delay(1000, token);
                                    if (await SendKeepAliveAsync())
                                    {
                                        GoProLog.Log("[KeepAlive] Phase 2: Reconnected via BLE AP toggle!");
                                        OnReconnected();
                                        return;
                                    }
                                }
                            }
                            catch (Exception toggleEx)
                            {
                                GoProLog.Log($"[KeepAlive] Phase 2 BLE toggle error: {toggleEx.Message}");
                            }
                        }
                    }
                    else if (!_ble.IsConnected && phase2Iteration % 3 == 0)
                    {
                        GoProLog.Log("[KeepAlive] Phase 2: SSID not visible, BLE disconnected — attempting BLE reconnect...");
                        try
                        {
                            if (await _ble.ConnectAsync(_device))
                            {
                                GoProLog.Log("[KeepAlive] Phase 2: BLE reconnected! Enabling WiFi AP...");
                                if (await _ble.EnableGoProWifiAsync())
                                {
                                    GoProLog.Log("[KeepAlive] Phase 2: WiFi AP enabled, waiting for SSID...");
                                    await Task.Delay(5000, token);
                                }
                                else
                                {
                                    GoProLog.Log("[KeepAlive] Phase 2: WiFi AP enable failed, will retry...");
                                    try
                                    {
                                        await _ble.ToggleWifiApAsync(false);
                                        await Task.Delay(3000, token);
                                        await _ble.ToggleWifiApAsync(true);
                                        await Task.Delay(5000, token);
                                    }
                                    catch
                                    {
                                        // Retried on the next iteration.
                                    }
                                }
                            }
                            else
                                GoProLog.Log("[KeepAlive] Phase 2: BLE reconnect failed (GoPro may still be off)");
                        }
                        catch (Exception bleEx)
                        {
                            GoProLog.Log($"[KeepAlive] Phase 2 BLE reconnect error: {bleEx.Message}");
                        }
                    }
                    else if (_ble.IsConnected)
                    {
                        GoProLog.Log("[KeepAlive] Phase 2: SSID not visible but BLE connected — enabling WiFi AP...");
                        try
                        {
                            await _ble.ToggleWifiApAsync(false);
                            await Task.Delay(3000, token);
                            await _ble.ToggleWifiApAsync(true);
                            await Task.Delay(5000, token);
                        }
                        catch (Exception apEx)
                        {
                            GoProLog.Log($"[KeepAlive] Phase 2 AP toggle error: {apEx.Message}");
                        }
                    }
                    else
                        GoProLog.Log($"[KeepAlive] Phase 2: SSID not visible, BLE disconnected. Next BLE attempt in {(3 - phase2Iteration % 3) * 10}s...");
                }
                catch (Exception phase2Ex)
                {
                    GoProLog.Log($"[KeepAlive] Phase 2 error: {phase2Ex.Message}");
                }
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            GoProLog.Log($"[KeepAlive] TryReconnect unexpected error: {ex.Message}");
        }
        finally
        {
            // Runs on every exit, including cancellation, so later failures can start recovery
            // again.
            _isReconnecting = false;
        }
    }

    /// <summary>
    /// Phase 1: Fast reconnect — 3 attempts with BLE AP toggle.
    /// Returns true if keep-alive succeeds and caller should declare reconnect.
    /// </summary>
    private async Task<bool> ExecutePhase1Async(CancellationToken token)
    {
        GoProLog.Log("[KeepAlive] Phase 1: Fast reconnect (3 attempts with BLE AP toggle)...");

        // The fixed delays per attempt are 1+4+4+1 = 10s, so about 30s for three attempts. BLE
        // calls, Wi-Fi connects and 3s HTTP timeouts come on top, within ForceReconnectAsync's 45s
        // cap.
        for (var attempt = 0; attempt < 3; attempt++)
        {
            if (token.IsCancellationRequested)
                return false;

            await Task.Delay(1000, token).ConfigureAwait(false);

            // The SSID check short-circuits, so no HTTP probe is made while on another network.
            if (CheckCurrentSsidMatch() && await SendKeepAliveAsync())
                return true;

            if (_ble.IsConnected)
            {
                try
                {
                    GoProLog.Log($"[KeepAlive] Phase 1 attempt {attempt + 1}/3: Toggling WiFi AP...");
                    await _ble.ToggleWifiApAsync(false);
                    await Task.Delay(4000, token).ConfigureAwait(false);
                    await _ble.ToggleWifiApAsync(true);
                    await Task.Delay(4000, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so cancellation stops the attempts instead of being logged as a
                    // toggle error. Both callers handle it.
                    throw;
                }
                catch (Exception bleEx)
                {
                    GoProLog.Log($"[KeepAlive] BLE AP toggle error: {bleEx.Message}");
                }
            }

            try
            {
                if (await _wifi.ConnectAsync())
                {
                    await Task.Delay(1000, token).ConfigureAwait(false);
                    if (await SendKeepAliveAsync())
                        return true;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception waifEx)
            {
                GoProLog.Log($"[KeepAlive] Phase 1 WiFi connect error: {waifEx.Message}");
            }
        }

        return false;
    }

    /// <summary>
    /// Forces a reconnect, bounded by ct (default 45s timeout).
    /// - If already healthy (SSID match + HTTP keepalive OK) → returns true.
    /// - If internal reconnect in progress (_isReconnecting) → waits up to timeout for ConnectionRestored.
    /// - Otherwise: sets _isReconnecting=true, triggers ExecutePhase1Async(linkedCt), OnReconnected() on success, always resets _isReconnecting.
    /// OperationCanceledException → timeout/cancel → return false.
    /// </summary>
    public async Task<bool> ForceReconnectAsync(CancellationToken ct = default)
    {
        // Step 1: Fast path — already healthy: SSID match AND HTTP keepalive OK.
        var ssidMatch = CheckCurrentSsidMatch();
        // Not bounded by ct. This probe can take up to the 3s HTTP timeout.
        var healthy = ssidMatch && await SendKeepAliveAsync();
        if (healthy)
        {
            GoProLog.Log("[KeepAlive] ForceReconnect: already healthy");
            return true;
        }

        // The 45s cap applies even when ct is never cancelled. Whichever source fires first
        // cancels the linked token.
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(45));
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

        // Step 2: If reconnect already running, wait for ConnectionRestored or timeout
        if (_isReconnecting)
        {
            GoProLog.Log("[KeepAlive] ForceReconnect: reconnect already in progress, awaiting...");
            var tcs = new TaskCompletionSource<bool>();
            EventHandler? onRestored = null;
            onRestored = (_, _) =>
            {
                // TrySetResult lets the first of restore or timeout win and makes the other a
                // no-op. Both paths unsubscribe.
                tcs.TrySetResult(true);
                ConnectionRestored -= onRestored!;
            };
            ConnectionRestored += onRestored;
            using var reg = linked.Token.Register(() =>
            {
                tcs.TrySetResult(false);
                ConnectionRestored -= onRestored!;
            });

            var result = await tcs.Task.ConfigureAwait(false);
            GoProLog.Log($"[KeepAlive] ForceReconnect: in-progress wait result={result}");
            return result;
        }

        // Step 3: Trigger reconnect directly (bypass TryReconnectAsync which swallows ct cancellation)
        _isReconnecting = true;
        GoProLog.Log("[KeepAlive] ForceReconnect: triggering Phase 1 directly");
        try
        {
            var phase1Success = await ExecutePhase1Async(linked.Token).ConfigureAwait(false);
            if (phase1Success)
                OnReconnected();
            GoProLog.Log($"[KeepAlive] ForceReconnect: Phase 1 result={phase1Success}");
            return phase1Success;
        }
        catch (OperationCanceledException)
        {
            GoProLog.Log("[KeepAlive] ForceReconnect: cancelled/timeout");
            return false;
        }
        finally
        {
            _isReconnecting = false;
        }
    }

    /// <summary>
    /// Fast SSID check: true when the current WiFi network is the GoPro's (case-insensitive).
    /// </summary>
    private bool CheckCurrentSsidMatch()
    {
        try
        {
            var current = GoProWifiConnector.GetCurrentSsid();
            // Case-insensitive. A null current SSID does not match a non-null device SSID, and
            // lookup errors count as no match.
            return string.Equals(current, _device.WifiSsid, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    private void OnReconnected()
    {
        _device.IsWifiConnected = true;
        _wifi.IsConnected = true;

        // Same once-per-outage rule as the loop, so ConnectionRestored fires only after
        // ConnectionLost.
        if (_hasReportedLost)
        {
            _hasReportedLost = false;
            ConnectionRestored?.Invoke(this, EventArgs.Empty);
        }

        GoProLog.Log("[KeepAlive] Connection restored!");
    }
}
