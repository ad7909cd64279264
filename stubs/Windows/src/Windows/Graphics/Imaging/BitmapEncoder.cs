// Stands in for Windows.Graphics.Imaging.BitmapEncoder of the Windows SDK projection: encodes a
// SoftwareBitmap into a stream. SkiaSharp does the encoding (JPEG and PNG).
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging;

public sealed class BitmapEncoder
{
    private readonly SKEncodedImageFormat _format;
    private readonly IRandomAccessStream _stream;
    private readonly int _quality;
    private SoftwareBitmap? _bitmap;

    private BitmapEncoder(SKEncodedImageFormat format, IRandomAccessStream stream, int quality)
    {
        _format = format;
        _stream = stream;
        _quality = quality;
    }

    public static Guid JpegEncoderId { get; } = new("1a34f5c1-4a5a-46dc-b644-1f4567e7a676");

    public static Guid PngEncoderId { get; } = new("6b7e638f-850a-4ea3-8b29-0c2e9e5d4bdf");

    public BitmapTransform BitmapTransform { get; } = new();

    public static IAsyncOperation<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream) =>
        CreateAsync(encoderId, stream, Array.Empty<KeyValuePair<string, BitmapTypedValue>>());

    /// <summary>The option "ImageQuality" (0..1) sets the JPEG quality; WIC's default is 0.9.</summary>
    public static IAsyncOperation<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream, IEnumerable<KeyValuePair<string, BitmapTypedValue>> encodingOptions)
    {
        SKEncodedImageFormat format;
        if (encoderId == JpegEncoderId) format = SKEncodedImageFormat.Jpeg;
        else if (encoderId == PngEncoderId) format = SKEncodedImageFormat.Png;
        else return TaskAsyncOperation<BitmapEncoder>.Failed(new ArgumentException("This host has no encoder " + encoderId, nameof(encoderId)));

        double quality = 0.9;
        foreach (var option in encodingOptions)
            if (option.Key == "ImageQuality") quality = global::System.Convert.ToDouble(option.Value.Value);
        return TaskAsyncOperation<BitmapEncoder>.FromResult(new BitmapEncoder(format, stream, (int)Math.Round(Math.Clamp(quality, 0, 1) * 100)));
    }

    public void SetSoftwareBitmap(SoftwareBitmap bitmap) => _bitmap = bitmap;

    /// <summary>Encodes the bitmap, scaled as BitmapTransform says, into the stream at its position.</summary>
    public IAsyncAction FlushAsync()
    {
        if (_bitmap is null)
            return TaskAsyncAction.Failed(new InvalidOperationException("No bitmap was set on the encoder."));
        if (_stream is not InMemoryRandomAccessStream target)
            return TaskAsyncAction.Failed(new ArgumentException("The stream does not come from this host."));

        using SKBitmap source = _bitmap.ToSkia();
        // Only ScaledWidth, ScaledHeight and InterpolationMode are read here, while Windows also
        // applies the transform's Rotation, Flip and Bounds when it encodes.
        int width = BitmapTransform.ScaledWidth > 0 ? (int)BitmapTransform.ScaledWidth : source.Width;
        int height = BitmapTransform.ScaledHeight > 0 ? (int)BitmapTransform.ScaledHeight : source.Height;
        SKBitmap toEncode = source;
        if (width != source.Width || height != source.Height)
        {
            SKSamplingOptions sampling = BitmapTransform.InterpolationMode switch
            {
                BitmapInterpolationMode.NearestNeighbor => new SKSamplingOptions(SKFilterMode.Nearest),
                BitmapInterpolationMode.Cubic => new SKSamplingOptions(SKCubicResampler.Mitchell),
                BitmapInterpolationMode.Fant => new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear),
                _ => new SKSamplingOptions(SKFilterMode.Linear),
            };
            toEncode = source.Resize(new SKImageInfo(width, height, source.ColorType, source.AlphaType), sampling)
                ?? throw new InvalidOperationException("The bitmap could not be scaled.");
        }
        try
        {
            using SKData data = toEncode.Encode(_format, _quality)
                ?? throw new InvalidOperationException("The bitmap could not be encoded.");
            data.SaveTo(target.Memory);
        }
        finally
        {
            if (!ReferenceEquals(toEncode, source)) toEncode.Dispose();
        }
        return TaskAsyncAction.Completed();
    }
}
