/*
 * Checks how TwoUpPrintComposer joins two JPEGs into one image, and that an undecodable input
 * yields null.
 */
using GalriVio.Client.ImageProcessorLibrary.Services;
using SkiaSharp;

namespace GalriVio.Tests.ImageProcessor;

public class TwoUpPrintComposerTests
{
    /// <summary>
    /// Encodes a solid-colour bitmap of the given size as a JPEG at quality 95.
    /// </summary>
    private static byte[] Jpeg(int width, int height, SKColor color)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(color);
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 95);
        return data.ToArray();
    }

    [Fact]
    public void Portrait_pair_is_laid_side_by_side_at_the_taller_height()
    {
        // Both images are portrait. The 150 by 200 image is matched to the taller height of 400,
        // which makes it 300 wide, so the width is 300 + 300 = 600.
        var result = TwoUpPrintComposer.ComposeSideBySide(Jpeg(300, 400, SKColors.Red), Jpeg(150, 200, SKColors.Blue));

        Assert.NotNull(result);
        using var composed = SKBitmap.Decode(result!.Bytes);
        Assert.Equal(400, composed.Height);
        Assert.Equal(600, composed.Width);
    }

    [Fact]
    public void Landscape_pair_is_stacked_at_the_wider_width()
    {
        // Both images are landscape. The 200 by 100 image is matched to the wider width of 400,
        // which makes it 200 tall, so the height is 300 + 200 = 500.
        var result = TwoUpPrintComposer.ComposeSideBySide(Jpeg(400, 300, SKColors.Red), Jpeg(200, 100, SKColors.Blue));

        Assert.NotNull(result);
        using var composed = SKBitmap.Decode(result!.Bytes);
        Assert.Equal(400, composed.Width);
        Assert.Equal(500, composed.Height);
    }

    [Fact]
    public void Undecodable_input_gives_no_result()
    {
        // Three bytes cannot be decoded as an image, so no result is produced even though the
        // second input is valid.
        Assert.Null(TwoUpPrintComposer.ComposeSideBySide(new byte[] { 1, 2, 3 }, Jpeg(10, 10, SKColors.Red)));
    }
}
