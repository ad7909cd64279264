/*
 * Draws a test sticker sheet as a PNG at the media's logical sheet size. Three filled shapes sit
 * on a transparent background: a circle, a ten-point star and a rounded rectangle, each stacked
 * down the centre with white strokes or text inside. The y positions are fixed pixel values that
 * assume a sheet roughly 2000 px tall.
 */
using SkiaSharp;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>Sticker test sayfası: şeffaf zeminde renkli, iç içe şekiller
/// içeren PNG.</summary>
public static class PixCutTestSheet
{
    /// <summary>4x7 test sayfasi. PNG baytlari.</summary>
    public static byte[] CreatePng() => CreatePng(PixCutMedia.Sticker4x7);

    /// <summary>Istenen medya icin, medyanin sayfa boyutunda test sayfasi.
    /// PNG baytlari.</summary>
    public static byte[] CreatePng(PixCutMedia media)
    {
        var width = media.SheetWidthPx;
        var height = media.SheetHeightPx;
        var info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var surface = SKSurface.Create(info);
        var canvas = surface.Canvas;
        // Transparent fill leaves only the shapes opaque, so alpha separates them from the
        // background.
        canvas.Clear(SKColors.Transparent);

        using var pay = new SKPaint { Color = new SKColor(0x7C, 0x3A, 0xED), IsAntialias = true };
        using var pai = new SKPaint { Color = new SKColor(0xF9, 0x73, 0x16), IsAntialias = true };
        using var halka = new SKPaint { Color = new SKColor(0x0D, 0x94, 0x88), IsAntialias = true };
        using var beyaz = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 6 };
        using var beyazDolu = new SKPaint { Color = SKColors.White, IsAntialias = true };
        using var font = new SKFont(SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold), 64f, 1f, 0f);

        // Dolu daire + icinde beyaz halka ve yazi.
        canvas.DrawCircle(width / 2f, 420, 300, pay);
        // Radius 260 inside the 300 disc puts the 6 px white ring 40 px in from the edge.
        canvas.DrawCircle(width / 2f, 420, 260, beyaz);
        canvas.DrawText("PixCut", width / 2f, 445, SKTextAlign.Center, font, beyazDolu);

        // Yildiz.
        using (var yildiz = new SKPath())
        {
            float cx = width / 2f, cy = 1080, dis = 320, ic = 135;
            for (int i = 0; i < 10; i++)
            {
                // The ten vertices start at -π/2 (top) and step π/5 (36°). Even indices use the
                // outer radius 320 and odd ones the inner 135, so vertex 0 is (cx, 760).
                var aci = -Math.PI / 2 + i * Math.PI / 5;
                var r = i % 2 == 0 ? dis : ic;
                var p = new SKPoint(cx + (float)(r * Math.Cos(aci)), cy + (float)(r * Math.Sin(aci)));
                if (i == 0) yildiz.MoveTo(p);
                else yildiz.LineTo(p);
            }
            yildiz.Close();
            canvas.DrawPath(yildiz, pai);
        }

        // Cift yuvarlak dortgen.
        var dis2 = new SKRect(width / 2f - 300, 1500, width / 2f + 300, 1950);
        canvas.DrawRoundRect(dis2, 80, 80, halka);
        var ic2 = dis2;
        // SKRect is a struct, so this shrinks only the copy, by 40 per side: 600x450 becomes
        // 520x370.
        ic2.Inflate(-40, -40);
        canvas.DrawRoundRect(ic2, 50, 50, beyaz);

        canvas.DrawText(media.Label, width / 2f, 1750, SKTextAlign.Center, font, beyazDolu);

        using var image = surface.Snapshot();
        // PNG keeps the alpha channel that the transparent background relies on.
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
