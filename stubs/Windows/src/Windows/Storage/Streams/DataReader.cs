// Stands in for Windows.Storage.Streams.DataReader of the Windows SDK projection: reads bytes from
// an input stream (after LoadAsync) or from a buffer.
using Windows.Foundation;

namespace Windows.Storage.Streams;

public sealed class DataReader : IDisposable
{
    private readonly IInputStream? _input;
    private readonly Queue<byte> _loaded = new();

    public DataReader(IInputStream inputStream)
    {
        _input = inputStream ?? throw new ArgumentNullException(nameof(inputStream));
    }

    private DataReader(ReadOnlySpan<byte> bytes)
    {
        foreach (byte b in bytes) _loaded.Enqueue(b);
    }

    public static DataReader FromBuffer(IBuffer buffer) => new(ArrayBuffer.Of(buffer).Bytes);

    public uint UnconsumedBufferLength => (uint)_loaded.Count;

    /// <summary>Reads up to count bytes from the stream into the reader; the result is the number read.</summary>
    public IAsyncOperation<uint> LoadAsync(uint count)
    {
        if (_input is not InMemoryRandomAccessStream.InputStreamAt input)
            return TaskAsyncOperation<uint>.Failed(new InvalidOperationException("The reader has no stream to load from."));
        var bytes = new byte[count];
        int n = input.Read(bytes);
        for (int i = 0; i < n; i++) _loaded.Enqueue(bytes[i]);
        return TaskAsyncOperation<uint>.FromResult((uint)n);
    }

    /// <summary>Fills the whole array; fewer loaded bytes than that is an error, as in WinRT.</summary>
    public void ReadBytes(byte[] value)
    {
        if (value.Length > _loaded.Count)
            throw new InvalidOperationException("The operation attempted to access data outside the valid range.");
        for (int i = 0; i < value.Length; i++) value[i] = _loaded.Dequeue();
    }

    public void Dispose() => _loaded.Clear();
}
