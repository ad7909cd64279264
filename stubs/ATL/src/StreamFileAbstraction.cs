// Stands in for ATL's reading from a caller's stream: hands the stream to TagLibSharp as a
// read-only file that TagLibSharp does not close.
namespace ATL;

internal sealed class StreamFileAbstraction : TagLib.File.IFileAbstraction
{
    private readonly Stream _stream;

    public StreamFileAbstraction(Stream stream) => _stream = stream;

    public string Name => "stream";

    public Stream ReadStream => _stream;

    public Stream WriteStream => _stream;

    // The caller owns the stream and disposes it.
    public void CloseStream(Stream stream) { }
}
