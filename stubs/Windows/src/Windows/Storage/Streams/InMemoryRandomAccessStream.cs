// Stands in for Windows.Storage.Streams.InMemoryRandomAccessStream of the Windows SDK projection: a
// random-access stream in memory, kept in a MemoryStream.
namespace Windows.Storage.Streams;

public sealed class InMemoryRandomAccessStream : IRandomAccessStream
{
    internal MemoryStream Memory { get; } = new();

    public ulong Size
    {
        get => (ulong)Memory.Length;
        set => Memory.SetLength((long)value);
    }

    public ulong Position => (ulong)Memory.Position;

    public void Seek(ulong position) => Memory.Position = (long)position;

    public IInputStream GetInputStreamAt(ulong position) => new InputStreamAt(this, (long)position);

    public void Dispose() => Memory.Dispose();

    /// <summary>A reader over the stream's bytes with its own position, as WinRT's GetInputStreamAt gives.</summary>
    internal sealed class InputStreamAt : IInputStream
    {
        private readonly InMemoryRandomAccessStream _owner;

        internal InputStreamAt(InMemoryRandomAccessStream owner, long position)
        {
            _owner = owner;
            Position = position;
        }

        internal long Position { get; private set; }

        internal int Read(Span<byte> into)
        {
            byte[] all = _owner.Memory.GetBuffer();
            long length = _owner.Memory.Length;
            int n = (int)Math.Max(0, Math.Min(into.Length, length - Position));
            all.AsSpan((int)Position, n).CopyTo(into);
            Position += n;
            return n;
        }

        public void Dispose()
        {
        }
    }
}
