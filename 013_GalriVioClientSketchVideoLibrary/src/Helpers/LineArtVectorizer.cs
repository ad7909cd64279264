/*
 * Turns a line-art image into vector strokes. An image is decoded, shrunk and thresholded to an
 * ink grid indexed [row, column]. The grid is then thinned to a one-pixel skeleton and walked into
 * point paths, which can be simplified, joined at close ends, filtered by length and put in
 * drawing order. Each method is static and keeps no shared state, and each output type feeds the
 * next step. Points are (x = column, y = row) in the shrunk pixel space.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace GalriVio.Client.SketchVideoLibrary.Helpers
{
    public static class LineArtVectorizer
    {
        /// <summary>İkili siyah (true=çizgi).</summary>
        public static bool[,] LoadBinary(Stream image, int maxDim, int threshold, out int w, out int h)
        {
            using SKBitmap src = SKBitmap.Decode(image) ?? throw new InvalidOperationException("Goruntu cozulemedi (desteklenmeyen bicim ya da bozuk veri).");
            // yalnız küçült, asla büyütme
            double ratio = Math.Min(1.0, (double)maxDim / Math.Max(src.Width, src.Height));
            // Example: a 3000×2000 image with maxDim 1000 gives ratio 1/3, so w = 1000 and h =
            // 667; Math.Max keeps a side at 1 even when maxDim is 0.
            w = Math.Max(1, (int)Math.Round(src.Width * ratio));
            h = Math.Max(1, (int)Math.Round(src.Height * ratio));
            using SKBitmap img = src.Resize(new SKImageInfo(w, h), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear))
                ?? throw new InvalidOperationException("Yeniden olceklendirme basarisiz");
            var bin = new bool[h, w];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    SKColor c = img.GetPixel(x, y);
                    // Pixels with alpha below 128 count as white (255) and are never ink; the
                    // others get a 0–255 luma from the 0.299/0.587/0.114 weights.
                    int lum = c.Alpha < 128 ? 255 : (int)(0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue);
                    // The test is strict: threshold 0 marks nothing, and any threshold above 255
                    // marks every opaque pixel.
                    bin[y, x] = lum < threshold;  // koyu → çizgi
                }
            return bin;
        }
        // ---------- Zhang-Suen inceltme ----------
        /// <summary>
        /// Zhang-Suen inceltme: çizgileri 1 piksel kalınlığında iskelete indirger.
        /// </summary>
        public static bool[,] Thin(bool[,] img)
        {
            int h = img.GetLength(0), w = img.GetLength(1);
            var t = (bool[,])img.Clone();
            var rm = new List<(int y, int x)>();
            bool changed = true; int safety = 0;
            // Each round runs both subpasses and repeats until a round removes nothing; after 200
            // rounds it stops even if strokes are still thicker than one pixel.
            while (changed && safety++ < 200)          // en fazla 200 tur
            {
                changed = false;
                for (int pass = 0; pass < 2; pass++)
                {
                    rm.Clear();
                    // Only interior pixels are tested, so ink on the outer rows and columns is
                    // never removed.
                    for (int y = 1; y < h - 1; y++)
                        for (int x = 1; x < w - 1; x++)
                        {
                            if (!t[y, x]) continue;
                            // p2..p9 are the 8 neighbours clockwise from the one above: p4 is
                            // right, p6 below, p8 left.
                            bool p2 = t[y - 1, x], p3 = t[y - 1, x + 1], p4 = t[y, x + 1], p5 = t[y + 1, x + 1];
                            bool p6 = t[y + 1, x], p7 = t[y + 1, x - 1], p8 = t[y, x - 1], p9 = t[y - 1, x - 1];
                            int b = (p2?1:0)+(p3?1:0)+(p4?1:0)+(p5?1:0)+(p6?1:0)+(p7?1:0)+(p8?1:0)+(p9?1:0);
                            // A pixel with fewer than 2 ink neighbours (a tip) or more than 6
                            // (inside a blob) is kept.
                            if (b < 2 || b > 6) continue;
                            bool[] q = { p2,p3,p4,p5,p6,p7,p8,p9,p2 };
                            // a counts off-to-on steps around the ring, with p2 repeated to close
                            // it; exactly one means the neighbours form one run, so removing the
                            // pixel cannot split a stroke.
                            int a = 0; for (int k = 0; k < 8; k++) if (!q[k] && q[k + 1]) a++;
                            if (a != 1) continue;
                            bool d1 = (pass == 0 ? (p2 && p4 && p6) : (p2 && p4 && p8));
                            bool d2 = (pass == 0 ? (p4 && p6 && p8) : (p2 && p6 && p8));
                            if (d1 || d2) continue;
                            rm.Add((y, x));
                        }
                    // Deletions are applied after the full scan, so every test in a subpass sees
                    // the grid as it was before that subpass.
                    foreach (var (y,x) in rm) t[y, x] = false;
                    if (rm.Count > 0) changed = true;
                }
            }
            return t;
        }
        /// <summary>İskeleti izle → x,y uzamında bağlı yollar (her yol ardışık piksellerden).</summary>
        public static List<List<(double x, double y)>> Trace(bool[,] skel)
        {
            int h = skel.GetLength(0), w = skel.GetLength(1);
            var used = new bool[h, w];
            var paths = new List<List<(double x, double y)>>();
            // Counts ink neighbours without looking at used, so a tip stays a tip after its
            // neighbours join a path.
            int Nb(int y, int x) { int cnt = 0; for (int dy = -1; dy <= 1; dy++) for (int dx = -1; dx <= 1; dx++) { if (dy == 0 && dx == 0) continue; if (y + dy >= 0 && y + dy < h && x + dx >= 0 && x + dx < w && skel[y + dy, x + dx]) cnt++; } return cnt; }
            (int y,int x)? NextOf(int y, int x)
            {
                // Orthogonal neighbours are tried before diagonals, and the first unused ink pixel
                // wins.
                int[] dys = { -1, 0, 1, 0, -1, -1, 1, 1 }, dxs = { 0, 1, 0, -1, -1, 1, -1, 1 };
                for (int k = 0; k < 8; k++)
                {
                    int ny = y + dys[k], nx = x + dxs[k];
                    if (ny >= 0 && ny < h && nx >= 0 && nx < w && skel[ny, nx] && !used[ny, nx]) return (ny, nx);
                }
                return null;
            }
            // A greedy walk: at a junction it takes one branch and leaves the others unused for a
            // later seed, so one stroke can end up as several paths.
            void FollowPath(int sy, int sx)
            {
                var path = new List<(double, double)>();
                int y = sy, x = sx;
                while (true)
                {
                    used[y, x] = true;
                    path.Add((x, y));             // x = sütun, y = satır
                    var nxt = NextOf(y, x);
                    if (nxt == null) break;
                    (y, x) = nxt.Value;
                }
                // A lone pixel is marked used but yields no path.
                if (path.Count >= 2) paths.Add(path);
            }
            // Seeding from tips (exactly one neighbour) walks open strokes from an end. The second
            // scan picks up what is left, such as loops with no tip.
            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                    if (skel[y, x] && !used[y, x] && Nb(y, x) == 1)   // uç (dal ucu) tohum
                        FollowPath(y, x);
            for (int y = 1; y < h - 1; y++)                              // kalanlar (kapalı döngüler)
                for (int x = 1; x < w - 1; x++)
                    if (skel[y, x] && !used[y, x])
                        FollowPath(y, x);
            return paths;
        }
        /// <summary>
        /// Ramer-Douglas-Peucker sadeleştirme: uç noktaları birleştiren doğruya
        /// <paramref name="eps"/>'ten yakın ara noktaları atar.
        /// </summary>
        public static List<(double x, double y)> Simplify(List<(double x, double y)> pts, double eps)
        {
            // Fewer than three points come back as the same list instance.
            if (pts.Count < 3) return pts;
            var keep = new bool[pts.Count];
            keep[0] = keep[keep.Length - 1] = true;
            var stack = new Stack<(int a, int b)>();
            stack.Push((0, pts.Count - 1));
            while (stack.Count > 0)
            {
                var (a, b) = stack.Pop();
                double maxD = -1; int maxI = -1;
                var (x1, y1) = pts[a]; var (x2, y2) = pts[b];
                double dx = x2 - x1, dy = y2 - y1, segLen = Math.Sqrt(dx * dx + dy * dy);
                for (int i = a + 1; i < b; i++)
                {
                    var (px, py) = pts[i];
                    // Perpendicular distance to the line through pts[a] and pts[b], or distance to
                    // pts[a] when the two coincide (a closed loop). Example: span (0,0)–(2,0) and
                    // point (1,0.2) give 0.4/2 = 0.2, so with eps 0.5 the point is dropped.
                    double dist = segLen < 1e-9
                        ? Math.Sqrt((px - x1) * (px - x1) + (py - y1) * (py - y1))
                        : Math.Abs(dy * px - dx * py + x2 * y1 - y2 * x1) / segLen;
                    if (dist > maxD) { maxD = dist; maxI = i; }
                }
                // Spans with no interior point leave maxI at −1 and are not split.
                if (maxD > eps && maxI > 0)
                {
                    keep[maxI] = true;
                    stack.Push((a, maxI));
                    stack.Push((maxI, b));
                }
            }
            var res = new List<(double, double)>();
            for (int i = 0; i < pts.Count; i++) if (keep[i]) res.Add(pts[i]);
            return res;
        }
        /// <summary>Uçları <paramref name="tol"/>'den yakın yolları birleştirir (önce kuyruk, sonra baş ucundan).</summary>
        public static List<List<(double x, double y)>> Merge(List<List<(double x, double y)>> paths, double tol)
        {
            // Only the outer list is copied; inner lists are reversed and extended in place.
            var work = new List<List<(double, double)>>(paths);
            var merged = new List<List<(double, double)>>();
            while (work.Count > 0)
            {
                var cur = work[work.Count - 1]; work.RemoveAt(work.Count - 1);
                // Starts by growing the tail; once no partner is found there, it switches once to
                // the head, then finishes this path.
                bool head = false;
                while (true)
                {
                    (double x, double y) end = head ? cur[0] : cur[cur.Count - 1];
                    // Starting at tol with strict tests means an end must be closer than tol; ties
                    // keep the first candidate found.
                    int bestIdx = -1; bool bestRev = false; double best = tol;
                    for (int w = 0; w < work.Count; w++)
                    {
                        var o = work[w];
                        double d1 = Dist(end.x, end.y, o[0].Item1, o[0].Item2);
                        double d2 = Dist(end.x, end.y, o[o.Count - 1].Item1, o[o.Count - 1].Item2);
                        if (d1 < best) { best = d1; bestIdx = w; bestRev = false; }
                        if (d2 < best) { best = d2; bestIdx = w; bestRev = true; }
                    }
                    if (bestIdx < 0)
                    {
                        if (!head) { head = true; continue; }
                        break;
                    }
                    var m = work[bestIdx]; work.RemoveAt(bestIdx);
                    // Orients m so its matched end touches cur. For the head, an unreversed match
                    // is reversed once, and a match at m's end is reversed twice and so left as
                    // is. Both touching points are kept.
                    if (bestRev) m.Reverse();
                    if (head) { m.Reverse(); m.AddRange(cur); cur = m; }
                    else cur.AddRange(m);
                }
                merged.Add(cur);
            }
            return merged;
        }
        /// <summary>Uzunluğu <paramref name="minLen"/>'den kısa yolları atar.</summary>
        public static List<List<(double x, double y)>> DropShort(List<List<(double x, double y)>> paths, double minLen)
            => paths.Where(p => PathLength(p) >= minLen).ToList();
        /// <summary>
        /// En yakın komşu sıralaması: (0,0)'dan başlayarak her seferinde bir önceki yolun bitişine
        /// en yakın ucu olan yol seçilir; gerekirse ters çevrilir.
        /// </summary>
        public static List<List<(double x, double y)>> Order(List<List<(double x, double y)>> paths)
        {
            var todo = new List<List<(double, double)>>(paths);
            var ordered = new List<List<(double, double)>>(paths.Count);
            // The cursor starts at the grid origin, so the first path is the one with an end
            // nearest (0,0).
            double cx = 0, cy = 0;
            while (todo.Count > 0)
            {
                int idx = 0; bool rev = false; double bd = double.MaxValue;
                for (int w = 0; w < todo.Count; w++)
                {
                    var p = todo[w];
                    double d1 = Dist(cx, cy, p[0].Item1, p[0].Item2);
                    double d2 = Dist(cx, cy, p[p.Count - 1].Item1, p[p.Count - 1].Item2);
                    if (d1 < bd) { bd = d1; idx = w; rev = false; }
                    if (d2 < bd) { bd = d2; idx = w; rev = true; }
                }
                var path = todo[idx]; todo.RemoveAt(idx);
                // The reversal changes the caller's list in place; the cursor then moves to the
                // path's new end.
                if (rev) path.Reverse();
                ordered.Add(path);
                (cx, cy) = path[path.Count - 1];
            }
            return ordered;
        }
        public static double Dist(double x1, double y1, double x2, double y2) => Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        /// <summary>
        /// Example: (0,0),(3,4),(3,10) gives 5 + 6 = 11; zero or one point gives 0.
        /// </summary>
        public static double PathLength(List<(double x, double y)> p) { double L = 0; for (int i = 1; i < p.Count; i++) L += Dist(p[i-1].x, p[i-1].y, p[i].x, p[i].y); return L; }
    }
}
