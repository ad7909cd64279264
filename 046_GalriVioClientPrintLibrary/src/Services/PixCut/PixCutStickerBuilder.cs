using GalriVio.Client.PrintLibrary.Services.PixCut.Cut;
using SkiaSharp;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>Sticker görselinden yazıcıya gidecek baskı işi:
/// JPEG raster ile o rasterla aynı kareyi kullanan kesim PLT'si.
/// Görsel 4x7 oranında değilse (4:3, 1:1...) burada durulur: hiçbir
/// kısmi/orantısız kesim üretilmez.
/// </summary>
public static class PixCutStickerBuilder
{
    /// <summary>Görsel 4x7 (1200x2100 px) sticker sayfasına uyuyor mu?</summary>
    public static bool Is4x7(int width, int height) => PixCutMedia.Sticker4x7.Matches(width, height);

    /// <summary>Kodlanmış görselin piksel boyutu (dekod etmeden ImageInfo'dan).</summary>
    public static (int Width, int Height)? ReadSize(byte[] encodedImage)
    {
        // Any failure while reading the header yields null, and so does an unrecognised format
        // where SKCodec.Create returns null. Callers get no reason for the failure, only the
        // missing size.
        try
        {
            using var data = SKData.CreateCopy(encodedImage);
            using var codec = SKCodec.Create(data);
            return codec != null ? (codec.Info.Width, codec.Info.Height) : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>4x7 sticker PNG'sinden baskı işi. `cutOptions` test/özel
    /// durum içindir (örn. MinArea ile küçük iki blok → iki ayrı çizgi);
    /// `null` ise varsayılan CutOptions.
    ///
    /// `media`: arayüzde seçilen medya; `null` → görüntünün kendi oranından çözülür.
    /// </summary>
    public static PixCutStickerJob Build(byte[] encodedImage, CutOptions? cutOptions = null, PixCutMedia? media = null)
    {
        // The image is decoded only once. Its own size picks the template media, and that media
        // sets the sheet size the cut and the print share.
        using var decoded = Decode(encodedImage);
        var (width, height) = (decoded.Width, decoded.Height);
        var templateMedia = PixCutMedia.ForImage(width, height)
            ?? throw new PixCutStickerException("unsupported_size",
                $"PixCut only cuts 4x7 sticker sheets (4:7, e.g. 1200x2100); this image is {width}x{height}.");
        // Seçilen medya görüntüyle uyuşmuyorsa media_mismatch (sessiz genişletme yok).
        media ??= templateMedia;
        // An explicit media must fit the image's own size. A mismatch throws here, before any cut
        // or print bytes exist.
        if (!media.Matches(width, height))
        {
            throw new PixCutStickerException("media_mismatch",
                $"The template is {templateMedia.Label} ({width}x{height}) but {media.Label} " +
                $"sticker paper is loaded; use a {media.Label} template or load {templateMedia.Label} paper.");
        }

        // Mantıksal sayfa boyutu: medyanın kendi sayfası. Kaynak farklı boyutta
        // ise tek adımda, Mitchell ile ölçeklenir.
        using var sheet = ToLogicalSheet(decoded, media);
        var raster = new CutRaster(sheet.Width, sheet.Height, sheet.Bytes);
        // The cut path is traced from the sheet's original colours, before any whitening, so
        // background detection still sees the coloured ground.
        var cutPath = CutPathBuilder.Build(raster, (cutOptions ?? new CutOptions()).WithSheet(media.CutSheet));

        // Kesim maskesi renkli zeminden çıktıysa baskı rasterinda o zemin beyaza çekilir.
        if (cutPath.MaskSource == MaskSource.BackgroundColor &&
            CutMask.DetectColoredBackground(raster, 28d) is { } bg)
        {
            // WhitenBackground edits raster.Data. The next two lines write those bytes back over
            // the sheet's pixels and tell Skia they changed, so the JPEG encoded below carries the
            // white background.
            var whitened = CutMask.WhitenBackground(raster, bg, 60d);
            System.Runtime.InteropServices.Marshal.Copy(raster.Data, 0, sheet.GetPixels(), raster.Data.Length);
            sheet.NotifyPixelsChanged();
            System.Diagnostics.Trace.WriteLine($"[PIXCUT] renkli zemin ({bg.R},{bg.G},{bg.B}) baskida beyaza cevrildi: {whitened} piksel");
        }

        // Encoding must come after the whitening step, or the print would keep the coloured
        // background that the cut was traced around.
        var (jpeg, quality) = EncodePrintRaster(sheet, media);

        // PLT ASCII olarak kodlanır.
        var plt = System.Text.Encoding.ASCII.GetBytes(cutPath.Plt);

        return new PixCutStickerJob
        {
            Jpeg = jpeg,
            JpegQuality = quality,
            Plt = plt,
            Cut = cutPath,
            SourceWidth = width,
            SourceHeight = height,
            Media = media
        };
    }

    /// <summary>Tek decode: kaynak görsel RGBA'da yeniden örneklenebilsin
    /// diye bitmap'e alınır (kodek objesi using kapsamında yaşar).</summary>
    private static SKBitmap Decode(byte[] encoded)
    {
        using var data = SKData.CreateCopy(encoded);
        using var codec = SKCodec.Create(data) ?? throw new PixCutStickerException("decode_failed", "image could not be decoded");
        var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        var bitmap = new SKBitmap(info);
        var result = codec.GetPixels(info, bitmap.GetPixels());
        // Truncated input still returns the bitmap, even though only part of the source may have
        // been decoded.
        if (result is not SKCodecResult.Success and not SKCodecResult.IncompleteInput)
        {
            // The caller never receives this bitmap, so it must be disposed before the exception
            // leaves.
            bitmap.Dispose();
            throw new PixCutStickerException("decode_failed", $"image could not be decoded ({result})");
        }
        return bitmap;
    }

    /// <summary>Kaynak sayfayı media'nın mantıksal sayfasına getir.
    /// Aynı boyuttaysa kopya. Mitchell ile tek adım.</summary>
    private static SKBitmap ToLogicalSheet(SKBitmap source, PixCutMedia media)
    {
        var info = new SKImageInfo(media.SheetWidthPx, media.SheetHeightPx, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        // A copy rather than the source itself, because the caller disposes both bitmaps
        // independently.
        if (source.Width == info.Width && source.Height == info.Height)
            return source.Copy();

        var resized = new SKBitmap(info);
        if (!source.ScalePixels(resized, new SKSamplingOptions(SKCubicResampler.Mitchell)))
        {
            resized.Dispose();
            throw new PixCutStickerException("decode_failed", "image could not be resized to the " + media.Label + " sheet");
        }
        return resized;
    }

    /// <summary>
    /// Qualities are tried in descending order, and the first result within 1 MB wins. That means
    /// at most 12 encodes.
    /// </summary>
    private static readonly int[] JpegQualities = { 95, 92, 90, 85, 80, 75, 70, 65, 60, 55, 50, 45 };

    /// <summary>Mantıksal sheet'i printer raster'ına yerleştirir (geri kalan alan
    /// beyaz) ve JPEG'e basar. JPEG 1MB sınırını karşılamak için aday listesinde
    /// kaliteyi azaltır; sağlanmazsa en düşük kaliteli üretimi döndürür.</summary>
    private static (byte[] Jpeg, int Quality) EncodePrintRaster(SKBitmap sheet, PixCutMedia media)
    {
        using var raster = SKSurface.Create(new SKImageInfo(media.RasterWidthPx, media.RasterHeightPx, SKColorType.Rgba8888, SKAlphaType.Premul));
        var canvas = raster.Canvas;
        canvas.Clear(SKColors.White); // sheetin dışı baskı alanı: beyaz
        using (var image = SKImage.FromBitmap(sheet))
        {
            // The sheet is drawn unscaled at the integer padding offset, so Nearest keeps its
            // pixels one to one.
            canvas.DrawImage(image, media.RasterPadX, media.RasterPadY, new SKSamplingOptions(SKFilterMode.Nearest));
        }

        using var snapshot = raster.Snapshot();
        byte[]? fallback = null;
        var fallbackQuality = 0;
        foreach (var quality in JpegQualities)
        {
            using var data = snapshot.Encode(SKEncodedImageFormat.Jpeg, quality);
            var bytes = data.ToArray();
            fallback = bytes;
            fallbackQuality = quality;
            // The limit is 1,048,576 bytes.
            if (bytes.Length <= 1024 * 1024)
                return (bytes, quality);
        }
        // This is the quality 45 result, and it can still be over 1 MB.
        return (fallback!, fallbackQuality); // hiçbiri 1MB'a sığmadı; en düşük kaliteli baskı kullanılır
    }

    /// <summary>İstemci arayüzü için önizleme JPEG'i: baskı rasteri + PLT yollarının
    /// overlay'i. Baskıya GİTMEZ; yalnız UI'da kesim çizgilerini göstermek için render edilir.</summary>
    public static byte[] RenderPreviewJpeg(PixCutStickerJob job, float scale = 0.4f, int quality = 82)
    {
        // The preview is rendered at full size with 6 px strokes, then shrunk. At the default
        // scale of 0.4 the lines end up about 2.4 px wide. Math.Max keeps each side at least 1 px.
        using var full = SKBitmap.Decode(RenderPreview(job, 6f))!;
        var size = new SKImageInfo(Math.Max(1, (int)(full.Width * scale)), Math.Max(1, (int)(full.Height * scale)));
        using var small = full.Resize(size, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear))!;
        using var image = SKImage.FromBitmap(small);
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
        return data.ToArray();
    }

    /// <summary>Önizleme PNG baytları: basılacak JPEG rasteri üzerine, PLT'deki
    /// tüm kesim yolları kırmızı çizgiyle çizilir. Koordinat dönüşümü: rasterin
    /// padding'i (media.RasterPadX/Y), plotter units → grid ve dikey flip
    /// (plotter Y'si yukarı, PNG Y'si aşağı).</summary>
    public static byte[] RenderPreview(PixCutStickerJob job, float strokeWidth = 4f)
    {
        using var raster = SKBitmap.Decode(job.Jpeg) ?? throw new PixCutStickerException("decode_failed", "print JPEG could not be decoded for preview");
        using var surface = SKSurface.Create(new SKImageInfo(raster.Width, raster.Height));
        var canvas = surface.Canvas;
        using (var image = SKImage.FromBitmap(raster))
        {
            canvas.DrawImage(image, 0, 0, new SKSamplingOptions(SKFilterMode.Nearest));
        }

        // Plotter units -> önizleme px.
        var placement = job.Cut.Placement;
        // This gives plotter units per grid cell. With, say, 4000 units over a 1200-cell grid, one
        // cell spans about 3.33 units. The same factor is used for both axes.
        var canvasScale = (double)placement.Sheet.WidthUnits / placement.GridWidth; // plotter units -> grid cell
        // The Y flip maps plotter y = 0 to grid row GridHeight - 1, the bottom row of the sheet
        // inside the padding.
        SKPoint ToPx(CutPoint u) => new SKPoint(
            (float)(job.Media.RasterPadX + u.X / canvasScale),
            (float)(job.Media.RasterPadY + placement.GridHeight - 1 - u.Y / canvasScale));

        using var stroke = new SKPaint { Color = new SKColor(230, 0, 0), Style = SKPaintStyle.Stroke, StrokeWidth = strokeWidth, IsAntialias = true, StrokeJoin = SKStrokeJoin.Round };
        foreach (var path in job.Cut.Document.Paths)
        {
            // Paths with fewer than 2 points draw nothing. No closing segment is added, so a ring
            // shows as closed only if its last point repeats the first.
            if (path.Count >= 2)
            {
                for (int i = 1; i < path.Count; i++)
                    canvas.DrawLine(ToPx(path[i - 1]), ToPx(path[i]), stroke);
            }
        }

        using var snapshot = surface.Snapshot();
        using var png = snapshot.Encode(SKEncodedImageFormat.Png, 100);
        return png.ToArray();
    }
}
