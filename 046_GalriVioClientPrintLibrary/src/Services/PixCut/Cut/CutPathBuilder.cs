/*
 * Builds knife paths from a raster image. Build first resolves the sheet placement, because its
 * scale turns every millimetre setting into source pixels (plotter pixels per mm divided by
 * scale). It then binarizes the image into a mask. In sticker mode it reshapes the mask and splits
 * shapes that touch, and it can also dilate the mask. It traces contours, smooths or simplifies
 * each one, and drops nested outlines unless holes are kept. Finally it adds overcut and maps the
 * points to PLT units. The result holds the encoded PLT, its document and stats, the contours, the
 * final mask and notes on the mask changes.
 */
using System.Diagnostics;

namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Görselin kendisinden bıçak yolu çıkarır.
///
/// Akış: binarize → dilate → kontur → düzleştir → overcut → pikselden birime.
/// Çıktı seçilen kâğıda (4 × 6 / 4 × 7 inç) yerleştirilir ve PLT olarak
/// encode edilir.
/// </summary>
public static class CutPathBuilder
{
    /// <summary>Bıçak yolu önce kaynak görselin kendi ölçeğinde çıkarılır
    /// (yumuşatma ve overcut dahil), sonra tek dönüşümle birime geçer.</summary>
    public static CutPathResult Build(CutRaster image, CutOptions? options = null)
    {
        var opts = options ?? new CutOptions();

        int width = image.Width, height = image.Height;

        // Resolve throws before any mask work for images smaller than 2x2 pixels or for a margin
        // that leaves no room on the grid.
        var placement = CutPlacement.Resolve(width, height, opts.Sheet,
            opts.FillMethod, opts.ScaleRatio, opts.Margin);

        BinaryMask mask = CutMask.Binarize(image, opts.Binarize, out MaskSource source);
        string? maskNote = null;

        // 300 dpi baskı pikselinin milimetre karşılığı.
        double plotterPixelsPerMm = 11.811023622047244;

        // Sticker sayfası: dış sınır önce şişirilip geri aşındırılır, delikler doldurulur.
        if (opts.KeepShapesSeparate && !opts.IncludeHoles)
        {
            // Background-colour masks use a fixed 1 px offset. Other masks use half a millimetre
            // in source pixels, floored, with a minimum of 1: at scale 2 this is floor(0.5 × 11.81
            // / 2) = 2 px. Dilating and then eroding by the same radius closes small gaps in the
            // outline before holes are filled.
            double stickerOffsetPx = source == MaskSource.BackgroundColor
                ? 1
                : Math.Max(1, Math.Floor(0.5 * plotterPixelsPerMm / placement.Scale));
            mask = StickerSheetSegmentation.FillHoles(
                CutMask.Erode(
                    CutMask.Dilate(mask, stickerOffsetPx, KernelShape.Ellipse),
                    stickerOffsetPx, KernelShape.Ellipse));

            // İnce haleler (0,5–3 mm) silinir.
            var haloStripped = StickerSheetSegmentation.RemoveThinHalos(
                mask, plotterPixelsPerMm / placement.Scale, 0.5, 3);
            // The mask and its note are replaced only when a different mask instance comes back.
            if (!ReferenceEquals(haloStripped, mask))
            {
                mask = haloStripped;
                maskNote = (maskNote == null ? "" : maskNote + ", ") + "hale silindi";
            }
        }

        // Birbirine değen şekiller ayrılır.
        if (opts.KeepShapesSeparate && !opts.IncludeHoles)
        {
            // Both radii are floored source pixels, so a 0 mm setting gives 0. The minimum area
            // uses integer division with a floor of 1: a 600x400 image gives 240000 / 6000 = 40.
            double erodePx = Math.Floor(opts.SeparationErodeMm * plotterPixelsPerMm / placement.Scale);
            double closePx = Math.Floor(opts.SeparationCloseMm * plotterPixelsPerMm / placement.Scale);
            mask = StickerSheetSegmentation.SplitTouchingShapes(
                mask, erodePx, Math.Max(1, width * height / 6000), closePx);

            string note = opts.SeparationErodeMm > 0
                ? $"ayrik sekil (asindirma {opts.SeparationErodeMm} mm)"
                : "ayrik sekil";
            // The separation note goes in front of any halo note already recorded.
            maskNote = maskNote == null ? note : note + ", " + maskNote;
        }

        if (opts.DilationMm > 0)
        {
            double dilationPx = Math.Floor(opts.DilationMm * plotterPixelsPerMm / placement.Scale);
            // Separated mode dilates with a minimum gap between shapes: MinCutSpacingMm converted
            // to source pixels, rounded, at least 1. Otherwise it is a plain dilation with the
            // configured kernel shape.
            mask = opts.KeepShapesSeparate
                ? StickerSheetSegmentation.DilateSeparated(mask, dilationPx,
                    Math.Max(1, Math.Round(opts.MinCutSpacingMm * plotterPixelsPerMm / placement.Scale)))
                : CutMask.Dilate(mask, dilationPx, opts.DilationShape);
        }

        // In sticker mode holes are filled once more on the mask produced by splitting and
        // dilation, just before tracing.
        if (opts.KeepShapesSeparate && !opts.IncludeHoles)
        {
            mask = StickerSheetSegmentation.FillHoles(mask);
        }

        // When smoothing is set, chain approximation is forced to None, so the smoother gets every
        // traced boundary point rather than a compressed chain.
        var contours = ContourTracer.FindContours(mask, new FindContoursOptions
        {
            MinArea = opts.MinArea,
            ChainApproximation = opts.Smoothing == null
                ? opts.ChainApproximation
                : ChainApproximation.None,
            IncludeHoles = opts.IncludeHoles,
            MaxContours = opts.MaxContours,
        });

        bool boundsFallback = false;
        // Only when the option is set does an empty trace become one clockwise rectangle on the
        // outer pixel centres. Otherwise no contours means no paths.
        if (contours.Count == 0 && opts.CutImageBoundsWhenEmpty)
        {
            // Kontur çıkmadı: görselin sınırları kesilir.
            boundsFallback = true;
            contours = [new CutContour(
                CutGeometry.Orient(
                [
                    new CutPoint(0, 0), new CutPoint(width - 1, 0),
                    new CutPoint(width - 1, height - 1), new CutPoint(0, height - 1),
                ], CutWinding.Clockwise), [])];
        }

        // Dikiş sol alt köşeye en yakın noktaya alınır.
        CutPoint? anchor = opts.Seam != CutSeam.BottomLeft ? null : new CutPoint(0, height - 1);
        // Example: at scale 2 one millimetre spans 11.81 / 2 ≈ 5.9 source pixels.
        double sourcePixelsPerMm = plotterPixelsPerMm / placement.Scale;

        // Smoothing, when configured, replaces Simplify. The rotation then starts each path at the
        // point nearest the bottom-left pixel (image Y grows downward), which places the seam and
        // its overcut there.
        List<CutPoint> SimplifyPath(IReadOnlyList<CutPoint> path)
        {
            var simplified = opts.Smoothing is { } smoothing
                ? CutSmoothing.SmoothClosed(path, smoothing, sourcePixelsPerMm)
                : PathSimplifier.Simplify(path, opts.Simplify);
            return anchor == null ? simplified : CutGeometry.RotateToNearest(simplified, anchor.Value);
        }

        // Inner paths under 3 points are dropped. An outer path under 3 points drops the whole
        // contour together with its inners.
        contours = [.. contours.Select(c => new CutContour(
            SimplifyPath(c.Outer),
            [.. c.Inners.Select(SimplifyPath).Where(inner => inner.Count >= 3)]))
            .Where(c => c.Outer.Count >= 3)];

        if (!opts.IncludeHoles)
        {
            contours = CutGeometry.RemoveNestedContours(contours);
        }

        // The minimum cut spacing in source pixels, reserved around each seam when overcut length
        // is limited.
        double minSpacingPx = opts.MinCutSpacingMm * sourcePixelsPerMm;

        List<CutPoint> ToUnits(IReadOnlyList<CutPoint> path) =>
            CutPlacement.PathToUnits(path, width, height, placement, opts.Angle, true);

        // The seam is measured against every segment of every other outer path, but not against
        // inner paths; with a single contour the distance stays at MaxValue. After subtracting the
        // minimum spacing, the remaining room is compared with MaxLength × 10 pixels. Example:
        // MaxLength 1.5 gives 15; with nearest 12 and spacing 4 the room is 8, so MaxLength
        // becomes 0.8.
        OvercutOptions? OvercutFor(int index, CutPoint seam)
        {
            if (opts.Overcut == null)
            {
                return null;
            }
            // Dikiş noktasına en yakın öteki yolun uzaklığı overcut boyunu sınırlar.
            double nearest = double.MaxValue;
            for (int j = 0; j < contours.Count; j++)
            {
                if (j == index)
                {
                    continue;
                }
                var other = contours[j].Outer;
                for (int k = 0; k < other.Count; k++)
                {
                    nearest = Math.Min(nearest,
                        CutGeometry.PointToSegmentDistance(seam, other[k], other[(k + 1) % other.Count]));
                }
            }

            double spacingRoom = nearest - minSpacingPx;
            double fullLength = opts.Overcut.MaxLength * 10;
            if (spacingRoom >= fullLength)
            {
                return opts.Overcut;
            }

            // Under 2 px of room the ramp is turned off (0 steps, 0 length) and the distance to
            // the neighbour is logged in millimetres.
            if (spacingRoom < 2)
            {
                Trace.WriteLine(
                    $"[PIXCUT] yol {index}: komsuya {nearest / sourcePixelsPerMm:F2} mm, overcut rampasi kapatildi");
                return new OvercutOptions
                {
                    Steps = 0,
                    MaxDegree = opts.Overcut.MaxDegree,
                    MaxLength = 0,
                    SnapToPixels = opts.Overcut.SnapToPixels,
                };
            }

            return new OvercutOptions
            {
                Steps = opts.Overcut.Steps,
                MaxDegree = opts.Overcut.MaxDegree,
                MaxLength = spacingRoom / 10,
                SnapToPixels = opts.Overcut.SnapToPixels,
            };
        }

        var paths = new List<IReadOnlyList<CutPoint>>();
        for (int i = 0; i < contours.Count; i++)
        {
            var contour = contours[i];
            // The seam is the first point of the outer path, which is the anchor-rotated start
            // when BottomLeft is chosen.
            var outerOvercut = OvercutFor(i, contour.Outer[0]);
            // Without overcut the path is closed by repeating its first point.
            var outerPath = outerOvercut == null
                ? ClosePath(contour.Outer)
                : Overcut.Apply(contour.Outer, outerOvercut);
            var result = ToUnits(outerPath);
            if (result.Count >= 2) paths.Add(result);

            foreach (var inner in contour.Inners)
            {
                // Inner paths use the unclamped overcut options, and only when OvercutHoles is
                // set.
                var innerPath = opts.Overcut == null || !opts.OvercutHoles
                    ? ClosePath(inner)
                    : Overcut.Apply(inner, opts.Overcut);
                var innerResult = ToUnits(innerPath);
                if (innerResult.Count >= 2) paths.Add(innerResult);
            }
        }

        // Encode is called with the same pressure, paths, park and version that this document
        // holds.
        var document = new PltDocument
        {
            Version = opts.Version,
            KnifePressure = opts.KnifePressure,
            Paths = paths,
            Park = opts.Park,
        };

        return new CutPathResult
        {
            Plt = PltDocument.Encode(opts.KnifePressure, paths, opts.Park, opts.Version),
            Document = document,
            Stats = PltStats.Of(document),
            Contours = contours,
            Mask = mask,
            MaskSource = source,
            MaskNote = maskNote,
            Placement = placement,
            UsedImageBoundsFallback = boundsFallback,
        };
    }

    /// <summary>Yolu ilk noktasını sona ekleyerek kapatır.</summary>
    internal static List<CutPoint> ClosePath(IReadOnlyList<CutPoint> path)
    {
        // Indexes path[0]. Here callers only pass paths of at least three points.
        return new List<CutPoint>(path) { path[0] };
    }
}
