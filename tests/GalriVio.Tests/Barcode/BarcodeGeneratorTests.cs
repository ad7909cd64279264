/*
 * Checks that BarcodeGenerator.GenerateQrPng returns PNG bytes that SkiaSharp can decode. The
 * image is expected to be square, with a side that is a multiple of 40 pixels, and its top-left
 * pixel must be white when white is the background colour.
 */
using Color = System.Drawing.Color;
using GalriVio.Client.BarcodeLibrary.Services;
using SkiaSharp;

namespace GalriVio.Tests.Barcode;

public class BarcodeGeneratorTests
{
    [Fact]
    public void Qr_code_is_a_png_drawn_in_the_given_colours()
    {
        var png = BarcodeGenerator.GenerateQrPng("https://example.com/s/abc", Color.Black, Color.White);

        using var bitmap = SKBitmap.Decode(png);
        Assert.NotNull(bitmap);
        // 40 pixels a module: the side is a whole number of modules.
        Assert.Equal(0, bitmap.Width % 40);
        Assert.Equal(bitmap.Width, bitmap.Height);
        Assert.Equal(SKColors.White, bitmap.GetPixel(0, 0));
    }
}
