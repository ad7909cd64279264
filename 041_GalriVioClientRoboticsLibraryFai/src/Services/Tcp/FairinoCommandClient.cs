/*
 * Runs a request-reply text protocol over one TCP connection, and ConnectAsync must succeed before
 * any send. ConnectAsync swaps in a new client and stream under _socketLock and empties the
 * receive buffer. SendAsync holds _sendLock for the whole exchange: it builds a frame with
 * BuildFrame, writes it, then pulls frames from _receiveBuffer through ReadFrameAsync and
 * TryTakeFrame until one carries the same command id. SendWithoutReply only writes. After Close or
 * Dispose, every send fails with the IOException thrown by CurrentStream.
 */
using GalriVio.Client.RoboticsLibrary.Abstractions.Networking;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Models;

namespace GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services.Tcp;

/// <summary>
/// 8080 komut portu istemcisi. Her komut <c>/f/bIII{sayaç}III{komut}III{uzunluk}III{veri}III/b/f</c>
/// çerçevesiyle gönderilir ve aynı komut kimliğini taşıyan cevap çerçevesi beklenir. Komutlar
/// sırayla gider; cevabı kapalı gönderilen (ServoJ) çerçevelerin arada gelen cevapları atlanır.
/// </summary>
internal sealed class FairinoCommandClient : IDisposable
{
    private const string FrameStart = "/f/b";
    private const string FrameEnd = "/b/f";
    private const string Separator = "III";

    /// <summary>
    /// Allows one SendAsync at a time, so only one caller reads the stream and a reply cannot be
    /// consumed by another waiting command.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly object _socketLock = new();
    /// <summary>
    /// Holds decoded text between reads, because one read can stop mid-frame or contain several
    /// frames.
    /// </summary>
    private readonly StringBuilder _receiveBuffer = new();
    private readonly byte[] _readChunk = new byte[4096];
    private TcpClient? _client;
    private NetworkStream? _stream;
    /// <summary>
    /// Sequence number written into every frame. It starts at 0, so the first frame carries 1.
    /// </summary>
    private int _counter;

    internal bool IsConnected
    {
        get
        {
            lock (_socketLock)
            {
                // True only when the socket reports itself connected and a stream is set.
                return _client?.Connected == true && _stream != null;
            }
        }
    }

    /// <summary>Bağlanır; hata olursa istisnayı fırlatmak yerine döndürür (başarıda null).</summary>
    internal async Task<Exception?> ConnectAsync(string host, int port, int timeoutMs, CancellationToken token)
    {
        // Any previous connection is closed before the new attempt, so a failed reconnect leaves
        // the client disconnected.
        Close();
        var client = new TcpClient { NoDelay = true };
        if (await QuietTcpConnect.ConnectAsync(client, host, port, timeoutMs, token).ConfigureAwait(false) is { } error)
        {
            client.Dispose();
            return error;
        }

        lock (_socketLock)
        {
            _client = client;
            _stream = client.GetStream();
            // Clearing here keeps text left over from an earlier connection from being parsed as a
            // reply.
            _receiveBuffer.Clear();
        }
        return null;
    }

    /// <summary>Komutu gönderir ve cevabını bekler.</summary>
    internal async Task<FairinoReply> SendAsync(int commandId, string data, int timeoutMs, CancellationToken token)
    {
        await _sendLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            NetworkStream stream = CurrentStream();
            byte[] frame = BuildFrame(commandId, data);
            // One linked source bounds the write and all the reads together, so timeoutMs is the
            // total for the exchange, not a per-read limit.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(timeoutMs);
            try
            {
                await stream.WriteAsync(frame, timeout.Token).ConfigureAwait(false);
                while (true)
                {
                    FairinoReply reply = await ReadFrameAsync(stream, timeout.Token).ConfigureAwait(false);
                    // Frames with another command id, such as replies to frames sent by
                    // SendWithoutReply, are dropped and reading continues.
                    if (reply.CommandId == commandId)
                    {
                        return reply;
                    }
                }
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                // Only the timeout's own cancellation becomes this TimeoutException. When the
                // caller's token is cancelled, the OperationCanceledException passes through
                // unchanged.
                throw new TimeoutException($"Fairino komutu {timeoutMs} ms içinde cevaplanmadı: {data}");
            }
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>Cevap beklemeden gönderir (ServoJ akışı; cevaplar kapalıyken).</summary>
    internal void SendWithoutReply(int commandId, string data)
    {
        NetworkStream stream = CurrentStream();
        byte[] frame = BuildFrame(commandId, data);
        stream.Write(frame, 0, frame.Length);
    }

    private NetworkStream CurrentStream()
    {
        lock (_socketLock)
        {
            return _stream ?? throw new IOException("Fairino komut soketi bağlı değil.");
        }
    }

    private byte[] BuildFrame(int commandId, string data)
    {
        // Interlocked keeps counters unique when frames are built on different threads. The length
        // field is the UTF-8 byte count of data, not its character count: with counter 7, command
        // 5 and data "ç1" (two characters, three bytes), the text is /f/bIII7III5III3IIIç1III/b/f.
        int counter = Interlocked.Increment(ref _counter);
        string text = FrameStart + Separator + counter.ToString(CultureInfo.InvariantCulture)
            + Separator + commandId.ToString(CultureInfo.InvariantCulture)
            + Separator + Encoding.UTF8.GetByteCount(data).ToString(CultureInfo.InvariantCulture)
            + Separator + data + Separator + FrameEnd;
        return Encoding.UTF8.GetBytes(text);
    }

    private async Task<FairinoReply> ReadFrameAsync(NetworkStream stream, CancellationToken token)
    {
        while (true)
        {
            if (TryTakeFrame(out FairinoReply? reply))
            {
                return reply!;
            }

            int read = await stream.ReadAsync(_readChunk, token).ConfigureAwait(false);
            // A read of zero bytes means the remote side closed the connection.
            if (read == 0)
            {
                throw new IOException("Fairino komut soketi kapandı.");
            }
            _receiveBuffer.Append(Encoding.UTF8.GetString(_readChunk, 0, read));
        }
    }

    /// <summary>Tampondaki ilk tam çerçeveyi ayırır; bozuk çerçeveyi atlar.</summary>
    private bool TryTakeFrame(out FairinoReply? reply)
    {
        reply = null;
        string buffered = _receiveBuffer.ToString();
        int start = buffered.IndexOf(FrameStart, StringComparison.Ordinal);
        if (start < 0)
        {
            return false;
        }
        int end = buffered.IndexOf(FrameEnd, start + FrameStart.Length, StringComparison.Ordinal);
        if (end < 0)
        {
            return false;
        }

        string frame = buffered.Substring(start, end + FrameEnd.Length - start);
        // Removing from index 0 also discards any text before the start marker, so stray bytes do
        // not stay in the buffer.
        _receiveBuffer.Remove(0, end + FrameEnd.Length);

        // /f/b III cnt III cmd III len III data III /b/f
        string[] parts = frame.Split(Separator);
        // Split yields the start marker, counter, command id, length, data and end marker, so a
        // well-formed frame has at least six parts.
        if (parts.Length < 6
            || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int counter)
            || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int commandId))
        {
            // The bad frame has already been removed from the buffer, so the recursive call moves
            // on to the next complete frame, or returns false once none is left.
            return TryTakeFrame(out reply);
        }

        // The data itself may not contain the separator, but everything between the length and
        // the end marker is joined back in case it does.
        string data = string.Join(Separator, parts, 4, parts.Length - 5);
        reply = new FairinoReply(counter, commandId, data);
        return true;
    }

    internal void Close()
    {
        lock (_socketLock)
        {
            // Errors from disposing are ignored so that both references are always cleared.
            try { _stream?.Dispose(); } catch (Exception) { }
            try { _client?.Dispose(); } catch (Exception) { }
            _stream = null;
            _client = null;
        }
    }

    public void Dispose()
    {
        Close();
        _sendLock.Dispose();
    }
}
