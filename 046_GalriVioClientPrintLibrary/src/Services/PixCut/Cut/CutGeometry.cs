namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kesim yollarının geometri yardımcıları. Alan ve yön görsel koordinatlarında (y aşağı)
/// hesaplanır.
/// </summary>
public static class CutGeometry
{
    /// <summary>JavaScript Math.round gibi: yarım değerler yukarı (+∞ yönüne) yuvarlanır.</summary>
    public static double JsRound(double value) => Math.Floor(value + 0.5);

    public static double Distance(CutPoint a, CutPoint b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>Yolun uzunluğu; closed ise son noktadan ilke dönüş de sayılır.</summary>
    public static double PathLength(IReadOnlyList<CutPoint> path, bool closed)
    {
        double length = 0;
        for (int i = 1; i < path.Count; i++)
            length += Distance(path[i - 1], path[i]);
        if (closed && path.Count > 1)
            length += Distance(path[^1], path[0]);
        return length;
    }

    /// <summary>Shoelace toplamının yarısı; y aşağı eksende saat yönü pozitiftir.</summary>
    public static double SignedArea(IReadOnlyList<CutPoint> path)
    {
        double sum = 0;
        for (int i = 0, j = path.Count - 1; i < path.Count; j = i++)
            sum += path[j].X * path[i].Y - path[i].X * path[j].Y;
        return sum / 2;
    }

    /// <summary>Kapalı halkanın alanı (yönden bağımsız).</summary>
    public static double PolygonArea(IReadOnlyList<CutPoint> path) => Math.Abs(SignedArea(path));

    /// <summary>Yolu istenen yöne çevirir; zaten o yöndeyse kopyasını döndürür.</summary>
    public static List<CutPoint> Orient(IReadOnlyList<CutPoint> path, CutWinding winding)
    {
        var result = new List<CutPoint>(path);
        bool clockwise = SignedArea(path) > 0;
        if (clockwise != (winding == CutWinding.Clockwise))
            result.Reverse();
        return result;
    }

    /// <summary>Kapalı yolu, <paramref name="anchor"/>a en yakın nokta başa gelecek şekilde döndürür.</summary>
    public static List<CutPoint> RotateToNearest(IReadOnlyList<CutPoint> path, CutPoint anchor)
    {
        if (path.Count == 0)
            return [];
        int best = 0;
        double bestDistance = double.MaxValue;
        for (int i = 0; i < path.Count; i++)
        {
            double distance = Distance(path[i], anchor);
            // Eşitlikte ilk bulunan kalır.
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = i;
            }
        }
        var result = new List<CutPoint>(path.Count);
        for (int i = 0; i < path.Count; i++)
            result.Add(path[(best + i) % path.Count]);
        return result;
    }

    public static double PointToSegmentDistance(CutPoint p, CutPoint a, CutPoint b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double lengthSquared = dx * dx + dy * dy;
        if (lengthSquared == 0)
            return Distance(p, a);
        double t = Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared, 0, 1);
        return Distance(p, new CutPoint(a.X + t * dx, a.Y + t * dy));
    }

    /// <summary>Tek-çift kuralıyla nokta, kapalı halkanın içinde mi.</summary>
    public static bool ContainsPoint(IReadOnlyList<CutPoint> polygon, CutPoint p)
    {
        bool inside = false;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            var a = polygon[i];
            var c = polygon[j];
            if ((a.Y > p.Y) != (c.Y > p.Y) &&
                p.X < (c.X - a.X) * (p.Y - a.Y) / (c.Y - a.Y) + a.X)
                inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// Başka bir konturun dış halkasının içinde kalan (ilk noktası içeride, alanı daha küçük)
    /// konturları atar; sıra korunur.
    /// </summary>
    public static List<CutContour> RemoveNestedContours(IReadOnlyList<CutContour> contours)
    {
        var areas = contours.Select(c => PolygonArea(c.Outer)).ToArray();
        var kept = new List<CutContour>(contours.Count);
        for (int i = 0; i < contours.Count; i++)
        {
            bool nested = false;
            for (int j = 0; j < contours.Count && !nested; j++)
            {
                if (i == j || areas[j] <= areas[i])
                    continue;
                nested = ContainsPoint(contours[j].Outer, contours[i].Outer[0]);
            }
            if (!nested)
                kept.Add(contours[i]);
        }
        return kept;
    }

    /// <summary>Tüm yolların kapsayan kutusu; hiç nokta yoksa null.</summary>
    public static (double MinX, double MinY, double MaxX, double MaxY)? BoundsOf(IEnumerable<IReadOnlyList<CutPoint>> paths)
    {
        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        bool any = false;
        foreach (var path in paths)
        {
            foreach (var point in path)
            {
                any = true;
                minX = Math.Min(minX, point.X);
                minY = Math.Min(minY, point.Y);
                maxX = Math.Max(maxX, point.X);
                maxY = Math.Max(maxY, point.Y);
            }
        }
        return any ? (minX, minY, maxX, maxY) : null;
    }
}
