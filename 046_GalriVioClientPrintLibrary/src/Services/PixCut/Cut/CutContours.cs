namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kontur bulma seçenekleri. Varsayılanlar: CHAIN_APPROX_SIMPLE,
/// MinArea=null (otomatik = W*H/1500), InnerWinding=CounterClockwise,
/// MaxContours=100, OutermostOnly=true, IncludeHoles=false.
/// </summary>
public sealed class FindContoursOptions
{
    /// <summary>null = otomatik = (double)W*H/1500 (ContourTracer.AutoMinArea).</summary>
    public double? MinArea { get; init; }
    public ChainApproximation ChainApproximation { get; init; } = ChainApproximation.Simple;
    public bool IncludeHoles { get; init; }
    public CutWinding OuterWinding { get; init; }
    public CutWinding InnerWinding { get; init; } = CutWinding.CounterClockwise;
    public int MaxContours { get; init; } = 100;
    public bool OutermostOnly { get; init; } = true;
}

/// <summary>
/// Suzuki-Abe 1985 komşuluk takibiyle dış sınır bulma,
/// cv2.findContours(RETR_EXTERNAL, CHAIN_APPROX_SIMPLE) benzeri: her bileşenin
/// taramada ilk bulunan sınır pikselinden başlanarak sınır takip edilir;
/// başlangıç kenarına dönülünce halka kapalı sayılır.
/// </summary>
public static class ContourTracer
{
    // 8-komşu ofset sırası: W,NW,N,NE,E,SE,S,SW.
    private static readonly int[] Dx = { -1, -1, 0, 1, 1, 1, 0, -1 };
    /// <summary>
    /// With y pointing down, each step of +1 in index turns clockwise, starting from west.
    /// </summary>
    private static readonly int[] Dy = { 0, -1, -1, -1, 0, 1, 1, 1 };

    /// <summary>W,NW,N,NE,E,SE,S,SW ofsetleri arasındaki indeks (0-7);
    /// bulunamazsa InvalidOperationException.</summary>
    private static int DirectionIndex(int dx, int dy)
    {
        // The backtrack point is always an 8-neighbour of the current pixel, because it is the
        // last non-inside candidate and neighbouring candidates around a pixel touch each other.
        for (var index = 0; index < 8; index++)
            if (Dx[index] == dx && Dy[index] == dy) return index;
        throw new InvalidOperationException($"({dx}, {dy}) bir 8-komsu ofseti degil");
    }

    /// <summary>Otomatik minimum alan: `(double)W * H / 1500.0`.</summary>
    public static double AutoMinArea(int width, int height) => (double)width * height / 1500.0;

    /// <summary>Sınır takibi (Suzuki-Abe): `inside` ile içeride sayılan
    /// hücrelerin sınırı, başlangıç (startX,startY) ve backtrack
    /// (backStartX,backStartY) noktasından izlenir. Çıktı kapalı halka; son
    /// nokta ilk noktayla aynıysa düşürülür. CHAIN_APPROX_SIMPLE sıkıştırması
    /// burada YAPILMAZ.</summary>
    private static List<CutPoint> TraceBoundary(Func<int, int, bool> inside, int startX, int startY, int backStartX, int backStartY, long maxSteps)
    {
        var points = new List<CutPoint>();
        var x = startX;
        var y = startY;
        var backX = backStartX;
        var backY = backStartY;
        // The stop check uses the first move (its point and its backtrack), not the start pixel.
        // This way a boundary that passes through the start pixel more than once is not cut short.
        int firstX = -1, firstY = -1, firstBackX = -1, firstBackY = -1;
        long steps = 0;
        do
        {
            points.Add(new CutPoint(x, y));
            var backIndex = DirectionIndex(backX - x, backY - y);
            int nextX = backX, nextY = backY, foundX = -1, foundY = -1;
            for (var offset = 1; offset <= 8; offset++)
            {
                // Suzuki-Abe: backtrack'ten hemen sonra gelen yönden başla
                var index = (backIndex + offset) & 7;
                var candX = x + Dx[index];
                var candY = y + Dy[index];
                if (inside(candX, candY))
                {
                    foundX = candX;
                    foundY = candY;
                    break;
                }
                nextX = candX;
                nextY = candY;
            }
            // A pixel with no inside neighbour returns a one-point list, which the area filter
            // later drops.
            if (foundX < 0) break; // tek izole piksel: kapalı döngü yok
            backX = nextX;
            backY = nextY;
            x = foundX;
            y = foundY;
            if (firstX < 0)
            {
                firstX = x;
                firstY = y;
                firstBackX = backX;
                firstBackY = backY;
            }
            else if (x == firstX && y == firstY && backX == firstBackX && backY == firstBackY)
            {
                break; // orijinal kenara döndü: sınır tamam
            }
            // This guard only bounds the loop in case the stop condition is never met.
            steps++;
        }
        while (steps <= maxSteps);

        // son nokta ilk noktayla aynıysa düşür
        if (points.Count > 1 && points[^1].X == points[0].X && points[^1].Y == points[0].Y)
            points.RemoveAt(points.Count - 1);
        return points;
    }

    /// <summary>CHAIN_APPROX_SIMPLE gibi kapalı halkadaki gereksiz ara noktaları
    /// kaldırır: her nokta için giriş ve çıkış yönünün sign(dx)/sign(dy)'si
    /// karşılaştırılır; yön değişen noktalar kalır, düz çizgideki ara noktalar
    /// düşer. Sonuç 3 noktadan az kalırsa halka olduğu gibi tutulur.</summary>
    public static List<CutPoint> CompressChain(IReadOnlyList<CutPoint> path)
    {
        var n = path.Count;
        // Fewer than 3 points cannot form corners, so they are returned as a copy.
        if (n < 3) return new List<CutPoint>(path);
        var kept = new List<CutPoint>();
        for (var k = 0; k < n; k++)
        {
            var p = path[(k - 1 + n) % n];
            var c = path[k];
            var s = path[(k + 1) % n];
            var idx = Math.Sign(c.X - p.X);
            var idy = Math.Sign(c.Y - p.Y);
            var odx = Math.Sign(s.X - c.X);
            var ody = Math.Sign(s.Y - c.Y);
            // Only direction changes are kept. In (0,0)→(1,0)→(2,0), the point (1,0) has the same
            // incoming and outgoing signs and is dropped.
            if (idx != odx || idy != ody) kept.Add(c);
        }
        if (kept.Count < 3) return new List<CutPoint>(path);
        return kept;
    }

    /// <summary>Foreground bileşenleri (8-bağlı) → dış sınır halkaları (+ istenirse
    /// delikler) → MinArea filtresi → CHAIN_APPROX_SIMPLE sıkıştırma → winding
    /// → alana göre azalan sıra → OutermostOnly → en fazla MaxContours.
    /// </summary>
    public static List<CutContour> FindContours(BinaryMask mask, FindContoursOptions? options = null)
    {
        options ??= new FindContoursOptions();
        var width = mask.Width;
        var height = mask.Height;
        var data = mask.Data;
        // With the automatic threshold, a 1200x2100 mask gives 1,680 square pixels.
        var threshold = options.MinArea ?? AutoMinArea(width, height);
        // The step cap is proportional to pixel count. For example, a 100x100 mask allows 80,016
        // steps.
        var guard = 8L * width * height + 16;
        // Anything outside the mask, and any value other than 255, counts as background. Tracing
        // along the image edge therefore never indexes out of range.
        bool Fg(int x, int y) => x >= 0 && y >= 0 && x < width && y < height && data[y * width + x] == 255;
        List<CutPoint> Approximate(IReadOnlyList<CutPoint> path) =>
            options.ChainApproximation == ChainApproximation.Simple ? CompressChain(path) : new List<CutPoint>(path);

        // 8-bağlı bileşenler: etiket + satır-satır taramada ilk görülen piksel
        var stenciled = new int[width * height];
        Array.Fill(stenciled, -1);
        var leftTop = new List<(int X, int Y)>();
        // Each pixel is labelled before it is pushed, so it is pushed at most once and W*H slots
        // always suffice. The hole fill reuses this stack under the same rule.
        var stack = new int[width * height];
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                var idx = y * width + x;
                if (data[idx] != 255 || stenciled[idx] != -1) continue;
                var component = leftTop.Count;
                // In a row-major scan, this is the component's topmost, then leftmost, pixel. Its
                // west neighbour is therefore background or outside the mask, which is what the
                // trace needs as its starting backtrack.
                leftTop.Add((x, y));
                var sp = 0;
                stack[sp++] = idx;
                stenciled[idx] = component;
                while (sp > 0)
                {
                    var cur = stack[--sp];
                    var cx = cur % width;
                    var cy = cur / width;
                    for (var i = 0; i < 8; i++)
                    {
                        var nx = cx + Dx[i];
                        var ny = cy + Dy[i];
                        if (nx < 0 || ny < 0 || nx >= width || ny >= height) continue;
                        var nidx = ny * width + nx;
                        if (data[nidx] != 255 || stenciled[nidx] != -1) continue;
                        stenciled[nidx] = component;
                        stack[sp++] = nidx;
                    }
                }
            }
        }

        // Her bileşenin dış sınırı, ilk görülen pikselinden izlenir.
        var rings = new List<List<CutPoint>>(leftTop.Count);
        foreach (var start in leftTop)
            rings.Add(TraceBoundary(Fg, start.X, start.Y, start.X - 1, start.Y, guard));

        var holesByComponent = new List<List<List<CutPoint>>>(leftTop.Count);
        for (var component = 0; component < leftTop.Count; component++)
            holesByComponent.Add(new List<List<CutPoint>>());

        if (options.IncludeHoles)
        {
            // delikler: kenara değmeyen arka-plan bileşenleri (4-bağlı)
            var holeLabels = new int[width * height];
            Array.Fill(holeLabels, -1);
            var dirX = new[] { -1, 1, 0, 0 };
            var dirY = new[] { 0, 0, -1, 1 };
            for (var sy = 0; sy < height; sy++)
            {
                for (var sx = 0; sx < width; sx++)
                {
                    var startIdx = sy * width + sx;
                    if (data[startIdx] == 255 || holeLabels[startIdx] != -1) continue;
                    var cells = new List<int>();
                    var touchesEdge = false;
                    var sp = 0;
                    stack[sp++] = startIdx;
                    // -2 only marks a pixel as visited. Hole components get no label of their own.
                    holeLabels[startIdx] = -2;
                    while (sp > 0)
                    {
                        var cur = stack[--sp];
                        cells.Add(cur);
                        var cx = cur % width;
                        var cy = cur / width;
                        if (cx == 0 || cy == 0 || cx == width - 1 || cy == height - 1)
                            touchesEdge = true;
                        for (var i = 0; i < 4; i++)
                        {
                            var nx = cx + dirX[i];
                            var ny = cy + dirY[i];
                            if (nx < 0 || ny < 0 || nx >= width || ny >= height) continue;
                            var nidx = ny * width + nx;
                            if (data[nidx] == 255 || holeLabels[nidx] != -1) continue;
                            holeLabels[nidx] = -2;
                            stack[sp++] = nidx;
                        }
                    }
                    // Background that reaches the border is outside every shape, so it is not a
                    // hole.
                    if (touchesEdge) continue;
                    // deliğin en üst/en sol pikseli; üstündeki ön plan pikselinin bileşenine ait
                    var holeTop = cells.Min();
                    var hx = holeTop % width;
                    var hy = holeTop / width;
                    var owner = stenciled[(hy - 1) * width + hx];
                    if (owner >= 0)
                        holesByComponent[owner].Add(TraceBoundary(Fg, hx, hy - 1, hx, hy, guard));
                }
            }
        }

        // Dış halka ve delikler aynı alan eşiğiyle süzülür; dış halka OuterWinding,
        // delikler InnerWinding yönüne çevrilir.
        bool HolePasses(List<CutPoint> hole) =>
            hole.Count >= 3 && CutGeometry.PolygonArea(hole) >= threshold;
        IReadOnlyList<CutPoint> OrientHole(List<CutPoint> hole) =>
            CutGeometry.Orient(Approximate(hole), options.InnerWinding);

        var all = new List<CutContour>();
        for (var component = 0; component < rings.Count; component++)
        {
            var ring = rings[component];
            // When an outer ring fails the filter, its holes are dropped along with it.
            if (ring.Count < 3 || CutGeometry.PolygonArea(ring) < threshold) continue;
            var holes = holesByComponent[component].Where(HolePasses).Select(OrientHole).ToList();
            all.Add(new CutContour(
                CutGeometry.Orient(Approximate(ring), options.OuterWinding),
                holes));
        }

        // Alana göre azalan, stabil sıralama (eşitlikte bileşen sırası korunur).
        var sortedByArea = all
            .OrderByDescending(c => CutGeometry.PolygonArea(c.Outer))
            .ToList();
        // OutermostOnly: ilk noktası daha önce tutulmuş bir dış halkanın içinde
        // kalan halkalar atılır.
        if (options.OutermostOnly && !options.IncludeHoles)
        {
            var kept = new List<CutContour>(sortedByArea.Count);
            foreach (var contour in sortedByArea)
            {
                var probe = contour.Outer[0];
                // Only the first point is tested. Horizontal edges never reach the division,
                // because the Y-straddle test rejects them first.
                if (kept.Exists(k => ContainsPoint(k.Outer, probe))) continue;
                kept.Add(contour);
            }
            sortedByArea = kept;
        }
        // A negative MaxContours yields an empty list. The cap is applied after filtering and
        // sorting, so the largest contours are kept.
        return sortedByArea.Take(Math.Max(0, options.MaxContours)).ToList();
    }

    /// <summary>Odd-even point-in-polygon: nokta, verilen dış halkanın içinde mi.</summary>
    private static bool ContainsPoint(IReadOnlyList<CutPoint> polygon, CutPoint p)
    {
        var inside = false;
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
}
