namespace GalriVio.Client.PrintLibrary.Interfaces;

/// <summary>
/// An open connection to one PixCut device. Reads and writes block up to their timeout; a read
/// that times out returns 0 bytes.
/// </summary>
public interface IPixCutTransport : IDisposable
{
    string DeviceId { get; }

    bool IsOpen { get; }

    void Write(PixCutChannel channel, byte[] data, int offset, int count, int timeoutMs);

    /// <summary>Bytes read, 0 when nothing arrived within <paramref name="timeoutMs"/>.</summary>
    int Read(PixCutChannel channel, byte[] buffer, int offset, int count, int timeoutMs);

    /// <summary>Discards pending input until the channel stays quiet; returns the bytes dropped.</summary>
    int DrainInput(PixCutChannel channel, int quietMs = 300);

    void Disconnect();
}
