// Part of the Windows SDK stand-in (no public counterpart): the IBuffer that the stand-in host
// hands out, a window on a managed byte array (shared, not copied, as WinRT's AsBuffer does).
namespace Windows.Storage.Streams;

internal sealed class ArrayBuffer : IBuffer
{
    private uint _length;

    internal ArrayBuffer(byte[] array, int offset, int capacity, int length)
    {
        Array = array;
        Offset = offset;
        Capacity = (uint)capacity;
        _length = (uint)length;
    }

    internal byte[] Array { get; }

    internal int Offset { get; }

    public uint Capacity { get; }

    public uint Length
    {
        get => _length;
        set
        {
            if (value > Capacity) throw new ArgumentOutOfRangeException(nameof(value));
            _length = value;
        }
    }

    internal Span<byte> Bytes => Array.AsSpan(Offset, (int)_length);

    internal Span<byte> Room => Array.AsSpan(Offset, (int)Capacity);

    internal static ArrayBuffer Of(IBuffer buffer) => buffer as ArrayBuffer
        ?? throw new ArgumentException("The buffer does not come from this host.", nameof(buffer));
}
