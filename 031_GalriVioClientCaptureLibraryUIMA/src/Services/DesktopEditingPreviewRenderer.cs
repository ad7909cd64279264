/*
 * Encodes an SKBitmap as a JPEG byte array with SkiaSharp and reports the bitmap's dimensions
 * through the out parameters, returning null with both left at zero when the input is null or
 * encoding fails.
 */
using SkiaSharp;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services;

/// <summary>
/// Bitmap'i SkiaSharp ile JPEG'e kodlar (<c>SKImage.FromBitmap</c> + <c>Encode(Jpeg, q)</c>).
/// </summary>
internal static class DesktopEditingPreviewRenderer
{
    public static byte[] EncodeJpeg(SKBitmap source, out int outW, out int outH, int jpegQuality = 90)
    {
        outW = 0; outH = 0;
        if (source is null) return null;
        using var skImage = SKImage.FromBitmap(source);
        using var encoded = skImage.Encode(SKEncodedImageFormat.Jpeg, jpegQuality);
        if (encoded is null) return null;
        outW = source.Width; outH = source.Height;
        return encoded.ToArray();
    }
}
