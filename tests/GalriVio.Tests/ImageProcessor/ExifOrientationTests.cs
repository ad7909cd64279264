using GalriVio.Client.ImageProcessorLibrary.Services;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.ImageProcessor;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class ExifOrientationTests
{
    /// <summary>A 40x20 JPEG, left half red and right half blue, carrying the EXIF orientation tag.</summary>
    private static byte[] JpegWithOrientation(ushort orientation)
    {
        using var bitmap = new SKBitmap(40, 20);
        bitmap.Erase(SKColors.Red);
        using (var canvas = new SKCanvas(bitmap))
            canvas.DrawRect(20, 0, 20, 20, new SKPaint { Color = SKColors.Blue });
        var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray();
        // APP1 "Exif" with a big-endian TIFF header and one IFD0 entry: Orientation (0x0112), SHORT, 1 value.
        byte[] tiff = [(byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0];
        byte[] header = [(byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0];
        var length = 2 + header.Length + tiff.Length;
        return [.. jpeg[..2], 0xFF, 0xE1, (byte)(length >> 8), (byte)length, .. header, .. tiff, .. jpeg[2..]];
    }

    [Fact]
    public void A_transverse_jpeg_is_baked_upright_and_not_blank()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var images = sp.GetRequiredService<ImageProcessorLocalService>();

        using var baked = SKBitmap.Decode(images.BakeExifOrientation(JpegWithOrientation(7)));

        // Transverse maps (x, y) to (h-1-y, w-1-x): the turned picture is 20x40, blue on top, red below.
        Assert.Equal((20, 40), (baked.Width, baked.Height));
        var (top, bottom) = (baked.GetPixel(10, 5), baked.GetPixel(10, 35));
        Assert.True(top.Blue > 200 && top.Red < 60, $"top pixel {top}");
        Assert.True(bottom.Red > 200 && bottom.Blue < 60, $"bottom pixel {bottom}");
    }

    /// <summary>An imported picture read through its stream to the end: a second reader of the stream gets the whole
    /// file again.</summary>
    [Fact]
    public void A_second_reader_of_an_images_stream_gets_the_whole_file()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var image = sp.GetRequiredService<ImageProcessorLocalService>().ImportImageFromData(JpegWithOrientation(1)).Image!;

        image.GetReadStream()!.CopyTo(Stream.Null);
        using var second = new MemoryStream();
        image.GetReadStream()!.CopyTo(second);

        Assert.Equal(image.GetImageBytes(), second.ToArray());
        image.ClearMemory();
    }
}
