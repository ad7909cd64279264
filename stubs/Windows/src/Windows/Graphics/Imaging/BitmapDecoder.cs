// Stands in for Windows.Graphics.Imaging.BitmapDecoder of the Windows SDK projection: decodes a
// picture from a stream (from its current position). SkiaSharp does the decoding.
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging;

public sealed class BitmapDecoder
{
    private readonly SKBitmap _decoded;

    private BitmapDecoder(SKBitmap decoded) => _decoded = decoded;

    public uint PixelWidth => (uint)_decoded.Width;

    public uint PixelHeight => (uint)_decoded.Height;

    public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
    {
        // Windows decodes from any IRandomAccessStream; this stub accepts only its own
        // InMemoryRandomAccessStream and fails the operation for every other stream.
        if (stream is not InMemoryRandomAccessStream source)
            return TaskAsyncOperation<BitmapDecoder>.Failed(new ArgumentException("The stream does not come from this host."));
        byte[] bytes = source.Memory.ToArray().AsSpan((int)source.Position).ToArray();
        SKBitmap? decoded = SKBitmap.Decode(bytes);
        return decoded is null
            ? TaskAsyncOperation<BitmapDecoder>.Failed(new global::System.Runtime.InteropServices.COMException(
                "No imaging component suitable to complete this operation was found.", unchecked((int)0x88982F50)))
            : TaskAsyncOperation<BitmapDecoder>.FromResult(new BitmapDecoder(decoded));
    }

    public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode) =>
        TaskAsyncOperation<SoftwareBitmap>.FromResult(SoftwareBitmap.FromSkia(_decoded, pixelFormat, alphaMode));
}
