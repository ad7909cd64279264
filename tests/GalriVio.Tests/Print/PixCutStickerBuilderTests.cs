/*
 * Drives PixCutStickerBuilder with PNG sheets drawn in memory. A sheet of the accepted 4 by 7
 * shape yields one cut path per sticker, PLT text that matches the cut, and a JPEG that decodes. A
 * sheet of any other shape is refused with a reason code.
 */
using GalriVio.Client.PrintLibrary.Services.PixCut;
using SkiaSharp;

namespace GalriVio.Tests.Print;

public class PixCutStickerBuilderTests
{
    /// <summary>
    /// Draws each disk as a filled orange-red circle of radius 250 around the given centre, on a
    /// transparent Rgba8888 bitmap, and returns the PNG bytes.
    /// </summary>
    private static byte[] StickerSheet(int width, int height, params (float X, float Y)[] disks)
    {
        using var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
        bitmap.Erase(SKColors.Transparent);
        using (var canvas = new SKCanvas(bitmap))
        using (var paint = new SKPaint { Color = SKColors.OrangeRed, IsAntialias = true })
        {
            foreach (var (x, y) in disks)
                canvas.DrawCircle(x, y, 250, paint);
        }
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    [Fact]
    public void Each_sticker_on_a_4x7_sheet_gets_its_own_cut_path()
    {
        // 1200 by 2100 pixels is the 4 by 7 ratio. The centres are 1000 pixels apart and each
        // radius is 250, which leaves a 500 pixel gap, so the disks stay two separate shapes.
        var job = PixCutStickerBuilder.Build(StickerSheet(1200, 2100, (600, 500), (600, 1500)));

        Assert.Equal(2, job.Cut.Document.Paths.Count);
        Assert.Equal(job.Cut.Plt, System.Text.Encoding.ASCII.GetString(job.Plt));
        using var print = SKBitmap.Decode(job.Jpeg);
        Assert.NotNull(print);
    }

    [Fact]
    public void Sheet_that_is_not_4x7_is_refused_before_any_cut()
    {
        // 1200 by 1800 is 4 by 6, so Build throws before any cut is produced.
        var error = Assert.Throws<PixCutStickerException>(() => PixCutStickerBuilder.Build(StickerSheet(1200, 1800, (600, 900))));
        Assert.Equal("unsupported_size", error.Reason);
    }
}
