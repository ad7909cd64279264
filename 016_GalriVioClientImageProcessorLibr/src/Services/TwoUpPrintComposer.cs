using System;
using GalriVio.Client.ImageProcessorLibrary.Models;
using SkiaSharp;

namespace GalriVio.Client.ImageProcessorLibrary.Services;

/// <summary>
/// Composes two independent uploaded images into one print-ready image.
/// Landscape pairs stack vertically; portrait pairs sit side by side.
/// The first image's orientation decides the layout.
/// </summary>
public static class TwoUpPrintComposer {
    public static TwoUpComposeResult? ComposeSideBySide(byte[] firstImage, byte[] secondImage) {
        // Missing or empty input returns null instead of throwing, the same result as a decode or
        // encode failure.
        if (firstImage == null || firstImage.Length == 0 ||
            secondImage == null || secondImage.Length == 0) {
            return null;
        }

        try {
            using var first = SKBitmap.Decode(firstImage);
            using var second = SKBitmap.Decode(secondImage);
            if (first == null || first.Width <= 0 || first.Height <= 0) { return null; }
            if (second == null || second.Width <= 0 || second.Height <= 0) { return null; }

            // A square first image counts as portrait and is laid out side by side.
            bool isLandscape = first.Width > first.Height;
            return ComposePair(first, second, vertical: isLandscape);
        } catch (Exception) {
            return null;
        }
    }

    private static TwoUpComposeResult? ComposePair(SKBitmap first, SKBitmap second, bool vertical) {
        using var paint = new SKPaint { IsAntialias = true };
        var sampling = new SKSamplingOptions(SKCubicResampler.Mitchell);

        int outputWidth;
        int outputHeight;
        SKRect firstRect;
        SKRect secondRect;

        if (vertical) {
            // The narrower image is scaled up to the wider one's width. For example, 4000x3000 and
            // 2000x1000 give a second scale of 2, a second height of 2000 and a 4000x5000 output.
            int width = Math.Max(first.Width, second.Width);
            float firstScale = (float)width / first.Width;
            float secondScale = (float)width / second.Width;
            // Heights are rounded to whole pixels so the second tile starts exactly where the
            // first ends.
            int firstHeight = (int)Math.Round(first.Height * firstScale);
            int secondHeight = (int)Math.Round(second.Height * secondScale);

            outputWidth = width;
            outputHeight = firstHeight + secondHeight;
            firstRect = new SKRect(0, 0, width, firstHeight);
            secondRect = new SKRect(0, firstHeight, width, firstHeight + secondHeight);
        } else {
            // The shorter image is scaled up to the taller one's height. For example, 3000x4000
            // and 1500x2000 give a 6000x4000 output.
            int height = Math.Max(first.Height, second.Height);
            float firstScale = (float)height / first.Height;
            float secondScale = (float)height / second.Height;
            int firstWidth = (int)Math.Round(first.Width * firstScale);
            int secondWidth = (int)Math.Round(second.Width * secondScale);

            outputWidth = firstWidth + secondWidth;
            outputHeight = height;
            firstRect = new SKRect(0, 0, firstWidth, height);
            secondRect = new SKRect(firstWidth, 0, firstWidth + secondWidth, height);
        }

        using var output = new SKBitmap(outputWidth, outputHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
        using (var canvas = new SKCanvas(output)) {
            // JPEG has no alpha, so clearing to white keeps any transparent source pixels white
            // rather than undefined.
            canvas.Clear(SKColors.White);
            using var firstImage = SKImage.FromBitmap(first);
            using var secondImage = SKImage.FromBitmap(second);
            canvas.DrawImage(firstImage, firstRect, sampling, paint);
            canvas.DrawImage(secondImage, secondRect, sampling, paint);
        }

        using var image = SKImage.FromBitmap(output);
        using var encoded = image.Encode(SKEncodedImageFormat.Jpeg, 95);
        // Encode signals failure with null rather than an exception.
        if (encoded == null) { return null; }

        return new TwoUpComposeResult(encoded.ToArray(), outputWidth, outputHeight);
    }

    /// <summary>
    /// Build a 2-up print layout by placing the real photo in one half and
    /// leaving the other half as a solid white tile — for listings that only
    /// have one photo. realImage's orientation drives the layout direction
    /// the same way it does for a genuine pair: a landscape photo yields a
    /// stacked output, a portrait photo yields a side-by-side output. With
    /// realIsSecond the real photo goes in the bottom / right half, otherwise
    /// in the top / left half. Returns null on decode failure or invalid
    /// dimensions.
    /// </summary>
    public static TwoUpComposeResult? ComposeSoloWithBlankHalf(byte[] realImage, bool realIsSecond = true) {
        if (realImage == null || realImage.Length == 0) { return null; }

        try {
            using var real = SKBitmap.Decode(realImage);
            if (real == null || real.Width <= 0 || real.Height <= 0) { return null; }

            // Real image keeps its native dimensions; the blank half mirrors
            // it on the opposite axis so both halves end up the same size.
            bool isLandscape = real.Width > real.Height;
            // For example, a 3000x2000 landscape photo gives a 3000x4000 output; with realIsSecond
            // it is drawn at y=2000.
            int outputWidth = isLandscape ? real.Width : real.Width * 2;
            int outputHeight = isLandscape ? real.Height * 2 : real.Height;
            // For example, a 2000x3000 portrait photo gives a 4000x3000 output; with realIsSecond
            // it is drawn at x=2000.
            int realOffsetX = isLandscape ? 0 : (realIsSecond ? real.Width : 0);
            int realOffsetY = isLandscape ? (realIsSecond ? real.Height : 0) : 0;

            using var output = new SKBitmap(outputWidth, outputHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(output)) {
                canvas.Clear(SKColors.White);
                using var paint = new SKPaint { IsAntialias = true };
                // The destination rectangle matches the source size, so the photo is drawn at 1:1
                // with no scaling.
                using var realSkImage = SKImage.FromBitmap(real);
                canvas.DrawImage(realSkImage,
                    new SKRect(realOffsetX, realOffsetY,
                        realOffsetX + real.Width, realOffsetY + real.Height),
                    new SKSamplingOptions(SKCubicResampler.Mitchell),
                    paint);
            }

            using var image = SKImage.FromBitmap(output);
            using var encoded = image.Encode(SKEncodedImageFormat.Jpeg, 95);
            if (encoded == null) { return null; }

            return new TwoUpComposeResult(encoded.ToArray(), outputWidth, outputHeight);
        } catch (Exception) {
            return null;
        }
    }
}
