// Stands in for Windows.Storage.Streams.IInputStream of the Windows SDK projection: a stream to read.
namespace Windows.Storage.Streams;

public interface IInputStream : IDisposable
{
}
