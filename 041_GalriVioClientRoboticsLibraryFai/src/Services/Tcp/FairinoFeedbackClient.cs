/*
 * Receives a continuous binary status stream. ConnectAsync closes any old connection, opens a new
 * socket, resets Latest and Faulted under _lock, and starts ReadLoopAsync on the thread pool with
 * a token that only this connection's Close cancels. The loop finds each frame head and reads the
 * header and body with ReadExactAsync. It then parses each sample through
 * FairinoFeedbackData.Parse and publishes it by storing Latest and raising Received on the loop's
 * thread. Close cancels the loop and disposes the socket; any stop not caused by Close sets
 * Faulted.
 */
using GalriVio.Client.RoboticsLibrary.Abstractions.Networking;
using System.Buffers.Binary;
using System.Net.Sockets;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Models;

namespace GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services.Tcp;

/// <summary>
/// 8083 durum akışı istemcisi: bağlandıktan sonra arka planda paketleri okur, son örneği
/// <see cref="Latest"/> olarak tutar ve her örnekte <see cref="Received"/> yayınlar.
/// </summary>
internal sealed class FairinoFeedbackClient : IDisposable
{
    private readonly object _lock = new();
    private TcpClient? _client;
    private CancellationTokenSource? _readCts;
    /// <summary>
    /// Volatile because the read loop writes these fields while other threads read Latest and
    /// Faulted without taking the lock.
    /// </summary>
    private volatile FairinoFeedbackData? _latest;
    private volatile bool _faulted;

    internal event EventHandler<FairinoFeedbackData>? Received;

    internal FairinoFeedbackData? Latest => _latest;

    /// <summary>Okuma döngüsü bir hatayla ya da soket kapanınca durdu.</summary>
    internal bool Faulted => _faulted;

    internal async Task<Exception?> ConnectAsync(string host, int port, int timeoutMs, CancellationToken token)
    {
        Close();
        var client = new TcpClient { NoDelay = true };
        if (await QuietTcpConnect.ConnectAsync(client, host, port, timeoutMs, token).ConfigureAwait(false) is { } error)
        {
            client.Dispose();
            return error;
        }

        var readCts = new CancellationTokenSource();
        lock (_lock)
        {
            _client = client;
            _readCts = readCts;
            _latest = null;
            _faulted = false;
        }
        NetworkStream stream = client.GetStream();
        // The loop runs unawaited, so its outcome is visible only through Faulted and Latest.
        _ = Task.Run(() => ReadLoopAsync(stream, readCts.Token));
        return null;
    }

    private async Task ReadLoopAsync(NetworkStream stream, CancellationToken token)
    {
        // HeaderSize must be at least 5: two head bytes, one further byte, then a little-endian
        // 16-bit data length at offsets 3 and 4.
        var header = new byte[FairinoFeedbackData.HeaderSize];
        try
        {
            while (!token.IsCancellationRequested)
            {
                // Resynchronises on the 0x5A5A head: bytes before it are skipped one at a time.
                await ReadExactAsync(stream, header.AsMemory(0, 2), token).ConfigureAwait(false);
                while (BinaryPrimitives.ReadUInt16LittleEndian(header) != FairinoFeedbackData.FrameHead)
                {
                    // Slides the two-byte window along by one byte. With incoming bytes 00 5A 5A,
                    // the first window 00 5A fails, and the shift gives 5A 5A, which matches.
                    header[0] = header[1];
                    await ReadExactAsync(stream, header.AsMemory(1, 1), token).ConfigureAwait(false);
                }
                await ReadExactAsync(stream, header.AsMemory(2, 3), token).ConfigureAwait(false);
                int dataLength = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(3, 2));

                // Data plus the two-byte checksum.
                var body = new byte[dataLength + 2];
                await ReadExactAsync(stream, body, token).ConfigureAwait(false);
                // The body is read in full before this check, so skipping a short frame still
                // leaves the stream aligned on the next frame.
                if (dataLength < FairinoFeedbackData.MinDataLength)
                {
                    continue;
                }

                // Each sample is stamped with DateTime.UtcNow at the moment its body has been
                // read.
                FairinoFeedbackData sample = FairinoFeedbackData.Parse(body.AsSpan(0, dataLength), DateTime.UtcNow);
                _latest = sample;
                try
                {
                    Received?.Invoke(this, sample);
                }
                catch (Exception)
                {
                    // A subscriber's failure does not stop the stream.
                }
            }
        }
        catch (Exception) when (!token.IsCancellationRequested)
        {
            // Only failures while the token is still live set Faulted. Exceptions after
            // cancellation, such as a read broken because Close disposed the socket, fall to the
            // empty catch below.
            _faulted = true;
        }
        catch (Exception)
        {
        }
    }

    private static async Task ReadExactAsync(NetworkStream stream, Memory<byte> buffer, CancellationToken token)
    {
        int offset = 0;
        // ReadAsync may return fewer bytes than requested, so the loop continues until the slice
        // is full; a zero-byte read means the stream ended.
        while (offset < buffer.Length)
        {
            int read = await stream.ReadAsync(buffer.Slice(offset), token).ConfigureAwait(false);
            if (read == 0)
            {
                throw new IOException("8083 durum akışı kapandı.");
            }
            offset += read;
        }
    }

    internal void Close()
    {
        lock (_lock)
        {
            // Cancelling first means that, when disposing the socket breaks the pending read, the
            // loop sees its token cancelled and does not count the stop as a fault.
            try { _readCts?.Cancel(); } catch (Exception) { }
            try { _client?.Dispose(); } catch (Exception) { }
            _readCts = null;
            _client = null;
        }
    }

    public void Dispose() => Close();
}
