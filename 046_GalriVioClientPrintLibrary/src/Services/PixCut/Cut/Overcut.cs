/*
 * Extends a closed cut contour beyond its starting point on both sides. Apply closes the contour
 * by repeating its first point, then uses Ramp to build two fans of points. The first fan leads
 * into the start along the reverse of the closing segment, and the second continues past the start
 * along that segment. Both fans bend toward the side that the vector from the second point to the
 * start points to.
 */
using System.Runtime.CompilerServices;

namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Overcut, konturun kapanis dugumunun disina bicagin havaya geri kalkmadan
/// kuvvet alip birakmasidir.
/// </summary>
public static class Overcut
{
    private static (double X, double Y) Normalise(double x, double y)
    {
        var length = Math.Sqrt(x * x + y * y);
        return length == 0 ? (0, 0) : (x / length, y / length);
    }

    /// <summary>
    /// Yola dik, baslangica bakan yon.
    /// </summary>
    private static (double X, double Y) PerpendicularToward(
        (double X, double Y) along,
        (double X, double Y) toward)
    {
        // The dot product projects toward onto along, which callers pass already normalised. For
        // along (1, 0) and toward (0.6, 0.8), the offset is 0.6, the remainder is (0, 0.8) and the
        // result is (0, 1). If nothing is left after the projection, the fallback is along turned
        // a quarter turn.
        var offset = along.X * toward.X + along.Y * toward.Y;
        var rx = toward.X - along.X * offset;
        var ry = toward.Y - along.Y * offset;
        // Son aralik sifir uzunlukta veya baslangici tamamen ayni dogruda.
        return Math.Sqrt(rx * rx + ry * ry) < 1e-9
            ? (-along.Y, along.X)
            : Normalise(rx, ry);
    }

    private static List<CutPoint> Ramp(
        CutPoint anchor,
        (double X, double Y) along,
        (double X, double Y) toward,
        int steps,
        double maxDegree,
        double radius,
        bool snap)
    {
        var perpendicular = PerpendicularToward(along, toward);
        var points = new List<CutPoint>(steps);
        for (var step = 1; step <= steps; step++)
        {
            // Angle and distance both grow linearly with the step. With steps 4, maxDegree 20 and
            // radius 8, step 2 lies 4 units from the anchor, turned 10 degrees from along toward
            // the perpendicular.
            var angle = maxDegree * step / steps * (Math.PI / 180.0);
            var length = radius * step / steps;
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);
            var x = anchor.X + length * (along.X * cos + perpendicular.X * sin);
            var y = anchor.Y + length * (along.Y * cos + perpendicular.Y * sin);
            points.Add(snap
                ? new CutPoint(Math.Floor(x), Math.Floor(y))
                : new CutPoint(x, y));
        }
        return points;
    }

    public static List<CutPoint> Apply(
        IReadOnlyList<CutPoint> contour,
        OvercutOptions? options = null)
    {
        options ??= new OvercutOptions();
        var count = contour.Count;
        if (count < 2)
        {
            return [.. contour];
        }

        var start = contour[0];
        var result = new List<CutPoint>(contour) { start };
        // The closed contour is returned without ramps when no step or no positive length is
        // configured.
        if (options.Steps <= 0 || options.MaxLength <= 0)
        {
            return result;
        }

        // endDirection points from the last point to the start. Normalise returns (0, 0) when
        // those two points coincide, which the check below catches.
        var endDirection = Normalise(start.X - contour[count - 1].X, start.Y - contour[count - 1].Y);
        var startDirection = Normalise(start.X - contour[1].X, start.Y - contour[1].Y);
        if (endDirection == (0.0, 0.0))
        {
            return result;
        }

        var radius = options.MaxLength * 10.0;
        var backward = Ramp(
            start,
            (-endDirection.X, -endDirection.Y),
            startDirection,
            options.Steps,
            options.MaxDegree,
            radius,
            options.SnapToPixels);
        backward.Reverse();
        var forward = Ramp(
            start,
            endDirection,
            startDirection,
            options.Steps,
            options.MaxDegree,
            radius,
            options.SnapToPixels);

        // The output order is the reversed incoming ramp (farthest point first), then the closed
        // contour from start back to start, then the outgoing ramp. With Steps n, this adds 2n
        // points.
        var overcutted = new List<CutPoint>(backward.Count + result.Count + forward.Count);

        overcutted.AddRange(backward);
        overcutted.AddRange(result);
        overcutted.AddRange(forward);

        return overcutted;
    }
}
