// Stands in for Windows.Storage.Streams.DataWriter of the Windows SDK projection: gathers bytes
// into a buffer (the in-memory form the code uses).
namespace Windows.Storage.Streams;

public sealed class DataWriter : IDisposable
{
    private readonly MemoryStream _bytes = new();

    public DataWriter()
    {
    }

    public void WriteBytes(byte[] value) => _bytes.Write(value, 0, value.Length);

    /// <summary>Hands over what was written as a buffer and starts empty again.</summary>
    public IBuffer DetachBuffer()
    {
        byte[] array = _bytes.ToArray();
        _bytes.SetLength(0);
        return new ArrayBuffer(array, 0, array.Length, array.Length);
    }

    public void Dispose() => _bytes.Dispose();
}
