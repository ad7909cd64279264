// Stands in for Windows.Storage.Streams.IBuffer of the Windows SDK projection: a block of bytes.
namespace Windows.Storage.Streams;

public interface IBuffer
{
    uint Capacity { get; }

    uint Length { get; set; }
}
