/*
 * Smooths closed pixel paths in four steps. It resamples at 1 px spacing and applies a wrap-around
 * Gaussian filter whose sigma comes from millimetres. It then resamples at the output spacing and
 * thins the result with closed Douglas–Peucker. Every millimetre setting is converted with the
 * sourcePixelsPerMm value the caller passes in. Indices wrap at both ends, so the start point is
 * smoothed like any other point.
 */
namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kontur yumuşatma ayarları.
/// </summary>
public sealed class CutSmoothingOptions
{
    /// <summary>Gauss filtresinin sigması, mm.</summary>
    public double SigmaMm { get; init; } = 1.0;

    /// <summary>Yumuşatılmış yolun nokta aralığı, mm.</summary>
    public double SpacingMm { get; init; } = 0.8;

    /// <summary>Seyreltme toleransı, mm. 0 = seyreltme yok.</summary>
    public double FlattenToleranceMm { get; init; } = 0.03;
}

/// <summary>
/// Kapalı konturları yeniden örnekleyip Gauss filtresiyle yumuşatır.
/// </summary>
public static class CutSmoothing
{
    /// <summary>Kapalı yolu yumuşatır; 8 noktadan kısa yollar aynen döner.</summary>
    public static List<CutPoint> SmoothClosed(IReadOnlyList<CutPoint> path,
        CutSmoothingOptions options, double sourcePixelsPerMm)
    {
        if (path.Count < 8)
        {
            return [.. path];
        }

        // Önce 1 piksel aralıkla eşit örnekleme.
        var sampled = Resample(path, 1.0);
        // Resample returns round(perimeter) points with a minimum of 3, so a tiny loop can fall
        // under 8 and is returned unchanged.
        int n = sampled.Count;
        if (n < 8)
        {
            return [.. path];
        }

        // Sigma has a floor of 0.5 px. At 11.81 px/mm, 1 mm gives a radius of ceil(35.4) = 36,
        // capped at n/2 − 1 so the kernel is shorter than the loop.
        double sigma = Math.Max(0.5, options.SigmaMm * sourcePixelsPerMm);
        int radius = Math.Min(n / 2 - 1, (int)Math.Ceiling(3 * sigma));
        var kernel = new double[2 * radius + 1];
        double kernelSum = 0;
        for (int i = -radius; i <= radius; i++)
        {
            double g = Math.Exp(-(i * i) / (2.0 * sigma * sigma));
            kernel[i + radius] = g;
            kernelSum += g;
        }
        // Normalising the weights to sum 1 keeps filtered points at their original scale.
        for (int i = 0; i < kernel.Length; i++)
        {
            kernel[i] /= kernelSum;
        }

        var filtered = new List<CutPoint>(n);
        for (int i = 0; i < n; i++)
        {
            double sx = 0, sy = 0;
            for (int k = -radius; k <= radius; k++)
            {
                // The double modulo maps negative indices such as −1 to n − 1.
                var p = sampled[((i + k) % n + n) % n];
                sx += p.X * kernel[k + radius];
                sy += p.Y * kernel[k + radius];
            }
            filtered.Add(new CutPoint(sx, sy));
        }

        // The default 0.8 mm at 11.81 px/mm gives about 9.45 px, with a floor of 1 px.
        double spacingPx = Math.Max(1, options.SpacingMm * sourcePixelsPerMm);
        var smoothed = Resample(filtered, spacingPx);

        // This value is in source pixels: 0.03 mm × 11.81 ≈ 0.35 px.
        double toleranceMm = options.FlattenToleranceMm * sourcePixelsPerMm;
        var flattened = toleranceMm > 0
            ? PathSimplifier.ClosedDouglasPeucker(smoothed, toleranceMm)
            : smoothed;
        // If flattening leaves fewer than 3 points, the resampled path is kept instead.
        return flattened.Count < 3 ? smoothed : flattened;
    }

    /// <summary>Kapalı yolu çevresi boyunca eşit aralıklı noktalarla yeniden örnekler.</summary>
    private static List<CutPoint> Resample(IReadOnlyList<CutPoint> path, double spacing)
    {
        // The step is perimeter / count, so spacing is exact along the loop, closing segment
        // included. A perimeter of 100 at spacing 9.45 gives 11 points, 9.09 apart.
        int n = path.Count;
        double perimeter = CutGeometry.PathLength(path, true);
        int count = Math.Max(3, (int)Math.Round(perimeter / spacing));
        double step = perimeter / count;
        var result = new List<CutPoint>(count);

        int segment = 0;
        double segmentStart = 0;
        double segmentLength = CutGeometry.Distance(path[0], path[1 % n]);
        for (int i = 0; i < count; i++)
        {
            double target = i * step;
            // The segment < n − 1 bound stops the walk on the closing segment.
            while (segmentStart + segmentLength < target && segment < n - 1)
            {
                segmentStart += segmentLength;
                segment++;
                segmentLength = CutGeometry.Distance(path[segment], path[(segment + 1) % n]);
            }
            // Zero-length segments use t = 0, which avoids division by zero.
            double t = segmentLength > 0 ? (target - segmentStart) / segmentLength : 0;
            var a = path[segment];
            var b = path[(segment + 1) % n];
            result.Add(new CutPoint(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t));
        }
        return result;
    }
}
