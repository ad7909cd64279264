#nullable enable

using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

namespace GalriVio.Client.RoboticsLibrary.KukaLibrary.Services;

/// <summary>
/// KUKA iiwa için bağlantı durumu makinesi: ping ile erişilebilirlik denetimi + UDP komutları.
/// </summary>
internal sealed class KukaIiwa : IDisposable
{
    /// <summary>"Yarım Küre" robot programı komutu.</summary>
    internal const string CommandHalfCircle = "1";

    /// <summary>"Ters V" robot programı komutu.</summary>
    internal const string CommandZigZag = "2";

    /// <summary>"Daire" robot programı komutu.</summary>
    internal const string CommandCircle = "3";

    /// <summary>"Zoom-In" robot programı komutu.</summary>
    internal const string CommandZoomIn = "4";

    /// <summary>Boşta döngüsünü başlatan komut.</summary>
    internal const string CommandIdleStart = "5";

    /// <summary>Boşta döngüsünü sonlandıran komut.</summary>
    internal const string CommandIdleStop = "0";

    /// <summary>true (varsayılan): ping döngüsü çalışır ve durum ping sonucuna göre güncellenir; false ise bağlantı doğrudan hazır sayılır.</summary>
    internal bool PingGateEnabled { get; set; } = true;
    /// <summary>
    /// Each cycle takes up to 1000 ms for the ping plus 3000 ms of delay, so a change can take
    /// about 4 s to show.
    /// </summary>
    private const int PingIntervalMs = 3000;
    private const int PingTimeoutMs = 1000;

    private readonly KukaUdpClient _udp = new();
    private readonly object _connectLock = new();
    private CancellationTokenSource? _connectionCts;
    private Task? _connectionTask;
    private RobotConnectionState _connectionState;
    private bool _isConnected;
    private string? _lastFaultSignature;
    private bool _disposed;

    /// <summary>IP <see cref="KukaUdpClient.Host"/> ile aynı nesnede — iki ayrı kaynak yok.</summary>
    internal string IpAddress { get => _udp.Host; set => _udp.Host = value ?? throw new ArgumentNullException(nameof(value)); }

    /// <summary><see cref="KukaUdpClient.Port"/> değiştirilince soket yeniden bağlanır.</summary>
    internal int Port { get => _udp.Port; set => _udp.Port = value; }

    /// <summary>Her komuttan sonra robotun onay (ACK) datagramı için beklenen süre (ms).</summary>
    internal int AckTimeoutMs { get => _udp.AckTimeoutMs; set => _udp.AckTimeoutMs = value; }

    /// <summary><see cref="ConnectionState"/>=<see cref="RobotConnectionState.Ready"/> iken true.</summary>
    internal bool IsConnected => _isConnected;

    /// <summary>Güncel bağlantı durumu.</summary>
    internal RobotConnectionState ConnectionState => _connectionState;

    internal event EventHandler<bool>? ConnectionStatusChanged;

    internal event EventHandler<RobotConnectionState>? ConnectionStateChanged;

    /// <summary>Gönderim hatası, dinleyici yokluğu veya onay gelmemesi bildirimi; hizmet <see cref="KukaIiwaService.RobotFault"/> olarak aktarır.</summary>
    internal event EventHandler<RobotFaultEventArgs>? RobotFault;

    /// <summary>Bağlantı döngüsünü (yeniden) başlatır; önceki döngü iptal edilir.</summary>
    internal void Connect()
    {
        lock (_connectLock)
        {
            // Cancelling the old token stops the previous loop at its next delay or loop check, so
            // only one loop keeps pinging.
            _connectionCts?.Cancel();
            _connectionCts = new CancellationTokenSource();
            var token = _connectionCts.Token;
            // Passing the token means a loop whose token is already cancelled never starts.
            _connectionTask = Task.Run(() => ConnectionLoopAsync(token), token);
        }
    }

    /// <summary>Ping döngüsünü durdurur ve durumu temizler.</summary>
    internal void Disconnect()
    {
        lock (_connectLock)
        {
            _connectionCts?.Cancel();
            _connectionCts = null;
            SetConnectionState(RobotConnectionState.Disabled);
        }
    }

    private async Task ConnectionLoopAsync(CancellationToken token)
    {
        // The flag is read only when the loop starts, so a change takes effect on the next
        // Connect.
        if (!PingGateEnabled)
        {
            // Ping geçidi kapalıyken robot doğrudan hazır sayılır; döngü ping yapmaz.
            SetConnectionState(RobotConnectionState.Ready);
            return;
        }

        SetConnectionState(RobotConnectionState.Connecting);
        while (!token.IsCancellationRequested)
        {
            try
            {
                bool reachable = await PingAsync(IpAddress, PingTimeoutMs).ConfigureAwait(false);
                // An unreachable host goes back to Connecting, not Faulted. PingAsync never
                // throws, so Faulted comes only from other exceptions, such as a
                // ConnectionStateChanged handler throwing.
                lock (_connectLock)
                {
                    if (token.IsCancellationRequested) break;
                    SetConnectionState(reachable ? RobotConnectionState.Ready : RobotConnectionState.Connecting);
                }
                await Task.Delay(PingIntervalMs, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop without touching the state. Disconnect sets Disabled
                // itself.
                break;
            }
            catch (Exception ex)
            {
                _ = ex;
                SetConnectionState(RobotConnectionState.Faulted);
                try
                {
                    await Task.Delay(PingIntervalMs, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }
    }

    private static async Task<bool> PingAsync(string ip, int timeoutMs)
    {
        try
        {
            using var ping = new Ping();
            PingReply reply = await ping.SendPingAsync(ip, timeoutMs).ConfigureAwait(false);
            // Any status other than Success counts as unreachable, including TimedOut.
            return reply.Status == IPStatus.Success;
        }
        catch { return false; }
    }

    /// <summary>
    /// Robot komutunu UDP üzerinden gönderir ve onay (ACK) bekler. Gönderim başarısızsa veya ACK gelmezse false döner ve <see cref="RobotFault"/> yayınlanır.
    /// </summary>
    internal async Task<bool> SendCommandAsync(string command, CancellationToken token = default)
    {
        // After Dispose this returns false without raising a fault.
        if (_disposed) return false;
        _ = _connectionState;

        KukaSendResult result = await _udp.SendAsync(command, token).ConfigureAwait(false);

        if (result.Acknowledged)
        {
            // Clearing the signature after an ACK lets the next fault be reported again.
            _lastFaultSignature = null;
            // An ACK marks the robot Ready even while pings fail. The next ping cycle can set it
            // back to Connecting.
            SetConnectionState(RobotConnectionState.Ready);
            return true;
        }

        if (!result.Sent)
        {
            RaiseFault(RobotFaultKind.SendFailed, (int)result.Error, command,
                $"UDP komutu gönderilemedi: \"{command}\" → {IpAddress}:{Port} ({result.Error}).");
        }
        else if (result.Error == System.Net.Sockets.SocketError.ConnectionReset)
        {
            RaiseFault(RobotFaultKind.NoListener, (int)result.Error, command,
                $"{IpAddress}:{Port} portunu dinleyen uygulama yok (ICMP port-unreachable). " +
                "Robot üzerindeki Sunrise uygulaması çalışmıyor olabilir.");
        }
        else
        {
            RaiseFault(RobotFaultKind.SendFailed, (int)result.Error, command,
                $"\"{command}\" gönderildi ama robot onay (ACK) dönmedi ({AckTimeoutMs} ms). " +
                "Komutun çalıştırıldığı doğrulanamıyor.");
        }

        return false;
    }

    private void RaiseFault(RobotFaultKind kind, int errorId, string command, string message)
    {
        // Fault kind and error code form the signature, and the command is not part of it.
        // Consecutive equal faults are reported once: three ack timeouts in a row give one event,
        // even for different commands.
        string signature = $"{kind}|{errorId}";
        if (signature == _lastFaultSignature) return;
        _lastFaultSignature = signature;
        RobotFault?.Invoke(this, new RobotFaultEventArgs(kind, errorId, command, message));
    }

    private void SetConnectionState(RobotConnectionState state)
    {
        if (_connectionState == state) return;
        _connectionState = state;

        bool connected = state == RobotConnectionState.Ready;
        // The bool event fires only when crossing into or out of Ready. Connecting → Faulted
        // raises only ConnectionStateChanged.
        if (_isConnected != connected)
        {
            _isConnected = connected;
            ConnectionStatusChanged?.Invoke(this, connected);
        }

        // Subscribers see ConnectionStatusChanged before ConnectionStateChanged.
        ConnectionStateChanged?.Invoke(this, state);
    }

    public void Dispose()
    {
        // A second Dispose does nothing.
        if (_disposed) return;
        _disposed = true;
        Disconnect();
        _udp.Dispose();
    }
}
