using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace GalriVio.Client.SketchVideoLibrary.Helpers
{
    /// <summary>
    /// Converts line-art PNG (black ink on white) into an ordered stroke set.
    /// Pipeline: LineArtVectorizer load binary -> thin -> trace -> merge ->
    /// Ramer-Douglas-Peucker simplify -> drop-short -> order.
    ///
    /// Size cap: downscale so max dimension <= 700px before vectorize.
    /// </summary>
    public static class SketchStrokeExtractor
    {
        public const int MaxDimension = 700;

        public static SketchStrokeSet Extract(byte[] lineArtImage)
        {
            using var ms = new MemoryStream(lineArtImage, writable: false);
            // Width and height come back from LoadBinary, so the stroke set shares the coordinate
            // space of the possibly downscaled bitmap.
            var binary = LineArtVectorizer.LoadBinary(ms, MaxDimension, 200, out var width, out var height);
            var polylines = LineArtVectorizer.Trace(LineArtVectorizer.Thin(binary));

            // Merge runs before Simplify so joined pieces are simplified as one line; polylines
            // under two points are removed before Order, so every stroke has a segment.
            var ordered = LineArtVectorizer.Order(
                LineArtVectorizer.DropShort(
                    LineArtVectorizer.Merge(polylines, 3.5)
                        .Select(p => LineArtVectorizer.Simplify(p, 1.0))
                        .ToList(),
                    4.0)
                .Where(p => p.Count >= 2)
                .ToList());

            // Vectorizer coordinates already sit in image space; they are copied as-is.
            var strokes = ordered.Select(p => (IReadOnlyList<(double X, double Y)>)p
                .Select(q => (X: q.Item1, Y: q.Item2)).ToList()).ToList();
            return new SketchStrokeSet(width, height, strokes);
        }
    }
}
