// Stands in for Windows.Graphics.Imaging.SoftwareBitmap of the Windows SDK projection: an
// uncompressed bitmap in memory. Pixels are kept tightly packed (Bgra8, Rgba8 or Gray8); SkiaSharp
// converts between pixel formats and alpha modes.
using SkiaSharp;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging;

public sealed class SoftwareBitmap : IDisposable
{
    internal SoftwareBitmap(BitmapPixelFormat format, BitmapAlphaMode alpha, int width, int height, byte[] pixels)
    {
        BitmapPixelFormat = format;
        BitmapAlphaMode = alpha;
        PixelWidth = width;
        PixelHeight = height;
        Pixels = pixels;
    }

    public BitmapPixelFormat BitmapPixelFormat { get; }

    public BitmapAlphaMode BitmapAlphaMode { get; }

    public int PixelWidth { get; }

    public int PixelHeight { get; }

    internal byte[] Pixels { get; }

    public static SoftwareBitmap Convert(SoftwareBitmap source, BitmapPixelFormat format, BitmapAlphaMode alpha)
    {
        SKImageInfo from = source.Info;
        SKImageInfo to = InfoOf(format, alpha, source.PixelWidth, source.PixelHeight);
        var pixels = new byte[to.BytesSize];
        unsafe
        {
            fixed (byte* src = source.Pixels)
            fixed (byte* dst = pixels)
            {
                using var pixmap = new SKPixmap(from, (IntPtr)src, from.RowBytes);
                if (!pixmap.ReadPixels(to, (IntPtr)dst, to.RowBytes, 0, 0))
                    throw new ArgumentException($"Cannot convert {source.BitmapPixelFormat} to {format}.");
            }
        }
        return new SoftwareBitmap(format, alpha, source.PixelWidth, source.PixelHeight, pixels);
    }

    /// <summary>The stand-in host has no Direct3D surfaces to copy from.</summary>
    public static IAsyncOperation<SoftwareBitmap> CreateCopyFromSurfaceAsync(IDirect3DSurface surface, BitmapAlphaMode alpha) =>
        TaskAsyncOperation<SoftwareBitmap>.Failed(new NotSupportedException("There is no Direct3D device in this host."));

    /// <summary>Copies the pixels, rows tightly packed, into the buffer (which must be large enough).</summary>
    public void CopyToBuffer(IBuffer buffer)
    {
        ArrayBuffer target = ArrayBuffer.Of(buffer);
        if (target.Capacity < Pixels.Length)
            throw new ArgumentException("The buffer is too small for the bitmap.", nameof(buffer));
        Pixels.CopyTo(target.Room);
        target.Length = (uint)Pixels.Length;
    }

    /// <summary>
    /// Dispose does nothing in this stub, so the pixels stay usable; the Windows class releases the
    /// bitmap, after which it can no longer be used.
    /// </summary>
    public void Dispose()
    {
    }

    internal SKImageInfo Info => InfoOf(BitmapPixelFormat, BitmapAlphaMode, PixelWidth, PixelHeight);

    internal static SKImageInfo InfoOf(BitmapPixelFormat format, BitmapAlphaMode alpha, int width, int height)
    {
        // Only Bgra8, Rgba8 and Gray8 are handled; Windows also has formats such as Gray16, Rgba16
        // and Nv12, which this stub rejects with ArgumentException, also in Convert.
        SKColorType color = format switch
        {
            BitmapPixelFormat.Bgra8 => SKColorType.Bgra8888,
            BitmapPixelFormat.Rgba8 => SKColorType.Rgba8888,
            BitmapPixelFormat.Gray8 => SKColorType.Gray8,
            _ => throw new ArgumentException($"The pixel format {format} is not supported by this host.", nameof(format)),
        };
        SKAlphaType alphaType = format == BitmapPixelFormat.Gray8 ? SKAlphaType.Opaque : alpha switch
        {
            BitmapAlphaMode.Straight => SKAlphaType.Unpremul,
            BitmapAlphaMode.Ignore => SKAlphaType.Opaque,
            _ => SKAlphaType.Premul,
        };
        return new SKImageInfo(width, height, color, alphaType);
    }

    /// <summary>A bitmap of a decoded picture, in the format asked for.</summary>
    internal static SoftwareBitmap FromSkia(SKBitmap bitmap, BitmapPixelFormat format, BitmapAlphaMode alpha)
    {
        SKImageInfo to = InfoOf(format, alpha, bitmap.Width, bitmap.Height);
        var pixels = new byte[to.BytesSize];
        unsafe
        {
            fixed (byte* dst = pixels)
            {
                if (!bitmap.PeekPixels().ReadPixels(to, (IntPtr)dst, to.RowBytes, 0, 0))
                    throw new ArgumentException($"Cannot convert the picture to {format}.");
            }
        }
        return new SoftwareBitmap(format, alpha, bitmap.Width, bitmap.Height, pixels);
    }

    /// <summary>A Skia copy of the pixels.</summary>
    internal SKBitmap ToSkia()
    {
        SKImageInfo info = Info;
        var bitmap = new SKBitmap(info);
        global::System.Runtime.InteropServices.Marshal.Copy(Pixels, 0, bitmap.GetPixels(), Pixels.Length);
        return bitmap;
    }
}
