// Stands in for Windows.Storage.Streams.IOutputStream of the Windows SDK projection: a stream to write.
namespace Windows.Storage.Streams;

public interface IOutputStream : IDisposable
{
}
