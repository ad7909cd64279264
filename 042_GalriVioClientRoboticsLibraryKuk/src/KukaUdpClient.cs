/*
 * Sends an ASCII command over a connected UDP socket, waits for one reply datagram as the
 * acknowledgement and reports the outcome as a KukaSendResult. SendAsync rejects an empty command
 * or a disposed client, then runs SendCoreAsync under a one-slot semaphore, so only one command
 * waits for a reply at a time. EnsureSocket reuses the socket while the host and port still match
 * the pair it was connected with, and otherwise builds a new one. A timeout, a connection reset or
 * any other failure drops the socket through ResetSocket, so the next send reconnects.
 */
#nullable enable

using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.RoboticsLibrary.KukaLibrary.Services;

/// <summary>
/// Robot sunucusuna ASCII komut gönderen ve onay (ACK) datagramı bekleyen UDP istemcisi.
/// Gönderimler sırayla yapılır; adres veya port değişince soket yeniden bağlanır.
/// </summary>
internal sealed class KukaUdpClient : IDisposable
{
    public const int DefaultPort = 30000;
    public const int DefaultAckTimeoutMs = 1000;

    /// <summary>
    /// One slot serialises send-and-wait; without it, two concurrent sends could each read the
    /// other's reply as their own ACK.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private UdpClient? _udp;
    /// <summary>
    /// An empty bound host together with a null socket makes the first EnsureSocket call connect.
    /// </summary>
    private string _boundHost = "";
    private int _boundPort;
    private string _host = "172.31.1.147";
    private int _port = 30000;
    private bool _disposed;

    /// <summary>
    /// Setting Host or Port leaves the current socket alone; the next send sees the mismatch in
    /// EnsureSocket and reconnects.
    /// </summary>
    public string Host { get => _host; set => _host = value ?? throw new ArgumentNullException(nameof(value)); }

    public int Port { get => _port; set => _port = value; }

    public int AckTimeoutMs { get; set; } = 1000;

    public SocketError LastError { get; private set; }

    public async Task<KukaSendResult> SendAsync(string command, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(command)) return KukaSendResult.Failure(SocketError.InvalidArgument);
        if (_disposed) return KukaSendResult.Failure(SocketError.Shutdown);

        // Caller cancellation while waiting here throws instead of returning a result.
        await _gate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            return await SendCoreAsync(command, token).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<KukaSendResult> SendCoreAsync(string command, CancellationToken token)
    {
        try
        {
            UdpClient udp = EnsureSocket();
            byte[] bytes = Encoding.ASCII.GetBytes(command);
            int sent = await udp.SendAsync(bytes, bytes.Length).ConfigureAwait(false);
            // A partial send is reported with Sent false, the same as a send that never happened.
            if (sent != bytes.Length)
            {
                LastError = SocketError.SocketError;
                return new KukaSendResult(false, false, null, SocketError.SocketError);
            }

            // The linked source ends the receive on either caller cancellation or AckTimeoutMs;
            // with 1000 ms, a reply arriving at 1200 ms counts as a timeout.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeoutCts.CancelAfter(AckTimeoutMs);
            try
            {
                UdpReceiveResult received = await udp.ReceiveAsync(timeoutCts.Token).ConfigureAwait(false);
                string reply = Encoding.ASCII.GetString(received.Buffer).Trim();
                LastError = SocketError.Success;
                return new KukaSendResult(true, true, reply, SocketError.Success);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                // The filter lets only the timer's cancellation reach here; caller cancellation
                // skips it and is rethrown at the outer catch.
                LastError = SocketError.TimedOut;
                // The socket is dropped so a reply arriving after the timeout cannot be read as the
                // next command's ACK.
                ResetSocket();
                return new KukaSendResult(true, false, null, SocketError.TimedOut);
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
            {
                // The datagram did leave, so Sent stays true; KukaIiwa reports this error as no
                // listener on the port.
                LastError = SocketError.ConnectionReset;
                ResetSocket();
                return new KukaSendResult(true, false, null, SocketError.ConnectionReset);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (SocketException ex)
        {
            LastError = ex.SocketErrorCode;
            ResetSocket();
            return KukaSendResult.Failure(ex.SocketErrorCode);
        }
        catch (Exception)
        {
            LastError = SocketError.SocketError;
            ResetSocket();
            return KukaSendResult.Failure(SocketError.SocketError);
        }
    }

    private UdpClient EnsureSocket()
    {
        // The socket is reused only while it is still connected to the current Host and Port.
        if (_udp is not null && _boundHost == _host && _boundPort == _port)
        {
            return _udp;
        }

        ResetSocket();
        var udp = new UdpClient();
        udp.Connect(_host, _port);
        _udp = udp;
        _boundHost = _host;
        _boundPort = _port;
        return udp;
    }

    private void ResetSocket()
    {
        try
        {
            _udp?.Dispose();
        }
        catch
        {
        }

        // Clearing the bound pair forces a fresh connect on the next send, even if Host and Port
        // are unchanged.
        _udp = null;
        _boundHost = "";
        _boundPort = 0;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        ResetSocket();
        _gate.Dispose();
    }
}
