using GalriVio.Client.PrintLibrary.Models;
using SkiaSharp;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Services;

/// <summary>
/// Applies the horizontal/vertical scale and pan of the print options to the picture before printing, so the printer receives
/// the composed pixels. The canvas keeps the source size, uncovered parts stay white, and the result is encoded as JPEG.
/// </summary>
internal static class PrintImageComposer
{
    /// <summary>
    /// Returns the input unchanged for null or empty data, null options, identity settings,
    /// undecodable data or any failure; otherwise it returns new JPEG bytes at quality 95.
    /// </summary>
    public static byte[] Apply(byte[] imageData, PrintOptions? opts)
    {
        if (imageData is null || imageData.Length == 0 || opts is null)
        {
            return imageData;
        }

        float scaleX = opts.HorizontalScale;
        float scaleY = opts.VerticalScale;
        float panX = opts.HorizontalPan;
        float panY = opts.VerticalPan;

        // Identity: nothing to compose.
        if (Math.Abs(scaleX - 1f) < 0.0001f && Math.Abs(scaleY - 1f) < 0.0001f && Math.Abs(panX) < 0.0001f && Math.Abs(panY) < 0.0001f)
        {
            // Returning the original bytes also skips the JPEG re-encode, so the input format is
            // kept.
            return imageData;
        }

        try
        {
            using var source = SKBitmap.Decode(imageData);
            if (source is null)
            {
                return imageData;
            }

            int width = source.Width;
            int height = source.Height;

            if (width <= 0 || height <= 0)
            {
                return imageData;
            }

            // Pan unit: a quarter of the short side, so both axes pan the same distance; pan is given in percent of it.
            double panPixelBasis = Math.Min(width, height) / 4d;
            if (panPixelBasis <= 0d)
            {
                panPixelBasis = 300d;
            }

            // For example, a 4000×3000 image gives a basis of 750 px, so a pan of 20 moves it 150
            // px.
            float panXDelta = (float)(panX / 100d * panPixelBasis);
            // Negated because canvas y grows downward, so a positive vertical pan moves the
            // picture up.
            float panYDelta = -(float)(panY / 100d * panPixelBasis);

            // Floor the scale so it never collapses to zero.
            scaleX = Math.Max(0.01f, scaleX);
            scaleY = Math.Max(0.01f, scaleY);

            // Canvas size unchanged; the source is scaled around its own center and then shifted by the pan.
            float drawW = width * scaleX;
            float drawH = height * scaleY;
            // For example, width 1000 at scale 1.5 gives drawW 1500 and drawX -250 before pan, so
            // the image overflows both edges equally and the canvas clips it.
            float drawX = (width - drawW) / 2f + panXDelta;
            float drawY = (height - drawH) / 2f + panYDelta;

            using var output = new SKBitmap(width, height, source.ColorType, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(output))
            {
                // White background behind the parts the image no longer covers.
                canvas.Clear(SKColors.White);

                var destination = new SKRect(drawX, drawY, drawX + drawW, drawY + drawH);
                using var paint = new SKPaint { IsAntialias = true };

                // Mitchell cubic resampling is used for the enlargement or reduction.
                using var sourceImage = SKImage.FromBitmap(source);
                canvas.DrawImage(sourceImage, destination, new SKSamplingOptions(SKCubicResampler.Mitchell), paint);
            }

            using var image = SKImage.FromBitmap(output);
            using SKData? encoded = image.Encode(SKEncodedImageFormat.Jpeg, 95);

            // If encoding yields nothing, the original bytes are sent instead.
            return encoded is null ? imageData : encoded.ToArray();
        }
        catch (Exception)
        {
            // A failing compose must never kill the job.
            return imageData;
        }
    }

    /// <summary>
    /// Records the dimensions of the image actually sent on the print options, for diagnostics.
    /// </summary>
    public static void RecordSentImage(byte[] imageData, PrintOptions? opts)
    {
        if (imageData is null || imageData.Length == 0 || opts is null)
        {
            return;
        }

        try
        {
            using var stream = new MemoryStream(imageData, writable: false);
            // The codec reads only the header, so the size is known without decoding the pixels.
            using var codec = SKCodec.Create(stream);
            if (codec is null)
            {
                return;
            }

            // Both sizes are set only when a codec was created; otherwise the options keep their
            // previous values.
            opts.SentImageWidthPx = codec.Info.Width;
            opts.SentImageHeightPx = codec.Info.Height;
        }
        catch
        {
            // Diagnostics only.
        }
    }
}
