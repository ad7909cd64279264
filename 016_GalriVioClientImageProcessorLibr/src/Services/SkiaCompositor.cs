using System;
using SkiaSharp;

namespace GalriVio.Client.ImageProcessorLibrary.Services;

/// <summary>
/// Owns an SKSurface during image composition and disposes it on Dispose.
///
/// Use `using var compositor = new SkiaCompositor(w, h);` and let Dispose
/// release the surface. After disposal, the caller MUST NOT touch the surface
/// or any object derived from it (Canvas).
/// </summary>
public sealed class SkiaCompositor : IDisposable
{
    private readonly SKSurface _surface;

    /// <summary>Output canvas width in pixels.</summary>
    public int Width { get; }

    /// <summary>Output canvas height in pixels.</summary>
    public int Height { get; }

    /// <summary>Underlying canvas. Valid only until this SkiaCompositor is disposed.</summary>
    internal SKCanvas Canvas => _surface.Canvas;

    /// <summary>
    /// Allocate an SKSurface for the requested output dimensions. The surface uses
    /// RGBA 8888 with Premul alpha + sRGB colour space.
    /// </summary>
    internal SkiaCompositor(int width, int height) {
        // Zero or negative sizes fail before allocation, with an argument error that always names
        // width, even when only height is bad.
        if (width <= 0 || height <= 0)
            throw new ArgumentOutOfRangeException(nameof(width), "Width/Height must be > 0.");
        Width = width;
        Height = height;
        var info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul, SKColorSpace.CreateSrgb());
        // Create reports failure by returning null rather than throwing, so convert it here and
        // _surface is never null afterwards.
        _surface = SKSurface.Create(info)
            ?? throw new InvalidOperationException("SKSurface.Create returned null.");
    }

    /// <summary>
    /// Snapshot the canvas to an SKImage and encode to the requested format/quality.
    /// Returns a copied byte[] — the SKImage / SKData are themselves disposed.
    /// Pass <paramref name="format"/> as <see cref="SKEncodedImageFormat.Png"/> /
    /// <see cref="SKEncodedImageFormat.Jpeg"/> / <see cref="SKEncodedImageFormat.Webp"/>.
    /// </summary>
    public byte[] SnapshotEncoded(SKEncodedImageFormat format, int quality) {
        // The snapshot freezes the current canvas contents, so drawing after this call does not
        // affect the returned bytes.
        using var image = _surface.Snapshot();
        using var encoded = image.Encode(format, quality);
        return encoded.ToArray();
    }

    /// <summary>
    /// PNG path that peeks the snapshot's pixels via <see cref="SKImage.PeekPixels()"/>
    /// and encodes the resulting SKPixmap directly, without PNG row filtering.
    ///
    /// If PeekPixels returns null, or the pixmap encode fails, falls back to the
    /// conventional SnapshotEncoded(Png, 100) path so the call is safe everywhere.
    /// </summary>
    public byte[] SnapshotEncodedFastLosslessPng() {
        using var image = _surface.Snapshot();
        // The pixmap borrows the image's pixel memory. Declaring it after the image means it is
        // disposed first, which keeps that memory alive while it is in use.
        using var pixmap = image.PeekPixels();
        if (pixmap == null) {
            // Conservative fallback: PeekPixels not available on this image.
            return SnapshotEncoded(SKEncodedImageFormat.Png, 100);
        }
        // No row filters and zlib level 1 make the encode faster at the cost of a larger file. The
        // output stays lossless.
        using var encoded = pixmap.Encode(new SKPngEncoderOptions(SKPngEncoderFilterFlags.None, 1));
        // Encode returns null on failure, so fall back to a fresh snapshot through the standard
        // PNG path.
        return encoded?.ToArray() ?? SnapshotEncoded(SKEncodedImageFormat.Png, 100);
    }

    /// <summary>
    /// Dispose the underlying SKSurface. After this, the SkiaCompositor and any view
    /// derived from its Canvas are unusable.
    /// </summary>
    public void Dispose() => _surface.Dispose();
}
