// Stands in for Windows.Storage.Streams.IRandomAccessStream of the Windows SDK projection: a
// seekable stream (the members the code calls).
namespace Windows.Storage.Streams;

public interface IRandomAccessStream : IInputStream, IOutputStream
{
    ulong Size { get; set; }

    ulong Position { get; }

    void Seek(ulong position);

    IInputStream GetInputStreamAt(ulong position);
}
