/*
 * Reduces the vertex count of closed cut paths. VisvalingamWhyatt removes the vertices that form
 * the smallest triangles with their neighbours. ClosedDouglasPeucker splits the ring in two and
 * runs the open DouglasPeucker on each half. ToPointCount bisects the Douglas-Peucker tolerance to
 * reach a point budget. Simplify chains the area pass with one of the two distance-based passes.
 */
using System.Runtime.CompilerServices;

namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

public sealed class SimplifyOptions
{
    public double MaxArea { get; init; } = 15.0;
    public double EpsilonRatio { get; init; } = 0.00055;
    public int? TargetPoints { get; init; }
}

public static class PathSimplifier
{
    /// <summary>
    /// This measures distance to the segment, not to the infinite line, because t is clamped to [0,
    /// 1]. For a (0,0), b (10,0) and p (15,3), the nearest point is b and the result is about 5.83.
    /// A zero-length segment falls back to the distance to a.
    /// </summary>
    private static double PerpendicularDistance(CutPoint p, CutPoint a, CutPoint b)
    {
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        var lengthSquared = dx * dx + dy * dy;
        if (lengthSquared == 0)
        {
            return CutGeometry.Distance(p, a);
        }

        var t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared;
        t = Math.Max(0, Math.Min(1, t));
        var projected = new CutPoint(a.X + t * dx, a.Y + t * dy);
        return CutGeometry.Distance(p, projected);
    }

    /// <summary>
    /// Uses an explicit stack instead of recursion. Both endpoints always stay, and a point is kept
    /// only when it lies strictly farther than epsilon from the segment spanning its current range.
    /// The output keeps the input order.
    /// </summary>
    public static List<CutPoint> DouglasPeucker(IReadOnlyList<CutPoint> path, double epsilon)
    {
        var count = path.Count;
        if (count < 3 || epsilon <= 0)
        {
            return [.. path];
        }

        var keep = new bool[count];
        keep[0] = true;
        keep[count - 1] = true;
        var stack = new Stack<(int From, int To)>();
        stack.Push((0, count - 1));
        while (stack.Count > 0)
        {
            var (from, to) = stack.Pop();
            if (to <= from + 1)
            {
                continue;
            }

            var worst = -1;
            // Starting worstDistance at epsilon leaves worst at -1 when no point in the span
            // exceeds the tolerance, so that whole span is dropped.
            var worstDistance = epsilon;
            var a = path[from];
            var b = path[to];
            for (var i = from + 1; i < to; i++)
            {
                var distance = PerpendicularDistance(path[i], a, b);
                if (distance > worstDistance)
                {
                    worstDistance = distance;
                    worst = i;
                }
            }

            if (worst < 0)
            {
                continue;
            }

            keep[worst] = true;
            stack.Push((from, worst));
            stack.Push((worst, to));
        }

        var result = new List<CutPoint>();
        for (var i = 0; i < count; i++)
        {
            if (keep[i])
            {
                result.Add(path[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Expects a ring without a repeated end point and needs at least 4 points. The split vertex is
    /// the one farthest from the first point; on ties the lowest index wins, and it is always at
    /// least 1.
    /// </summary>
    public static List<CutPoint> ClosedDouglasPeucker(IReadOnlyList<CutPoint> path, double epsilon)
    {
        var count = path.Count;
        if (count < 4 || epsilon <= 0)
        {
            return [.. path];
        }

        var start = path[0];
        var splitIndex = 0;
        var widestDistance = -1.0;
        for (var i = 1; i < count; i++)
        {
            var distance = CutGeometry.Distance(path[i], start);
            if (distance > widestDistance)
            {
                widestDistance = distance;
                splitIndex = i;
            }
        }
        var first = new List<CutPoint>(splitIndex + 1);
        for (var i = 0; i <= splitIndex; i++)
        {
            first.Add(path[i]);
        }
        var second = new List<CutPoint>(count - splitIndex + 1);
        for (var i = splitIndex; i < count; i++)
        {
            second.Add(path[i]);
        }
        // Appending start makes the second half end at the first point, so its simplification
        // keeps the closing edge.
        second.Add(start);

        var simplifiedFirst = DouglasPeucker(first, epsilon);
        var simplifiedSecond = DouglasPeucker(second, epsilon);

        var simplified = new List<CutPoint>(simplifiedFirst.Count + simplifiedSecond.Count);
        // Each half's last point is skipped. The first half ends at the split point, which the
        // second half starts with, and the second half ends at the repeated start. For example,
        // halves [0, 3, 5] and [5, 8, 0] merge to [0, 3, 5, 8].
        for (var i = 0; i < simplifiedFirst.Count - 1; i++)
        {
            simplified.Add(simplifiedFirst[i]);
        }
        for (var i = 0; i < simplifiedSecond.Count - 1; i++)
        {
            simplified.Add(simplifiedSecond[i]);
        }

        if (simplified.Count >= 3)
        {
            return simplified;
        }

        return RestoreMinimumVertices(path, simplified);
    }

    /// <summary>
    /// Adds original points until three are kept or the path is used up. With one kept point, it
    /// adds the point farthest from it; with two, the point farthest from their segment. Points
    /// whose coordinates match a kept point are skipped, and new points go at the end rather than
    /// in path order.
    /// </summary>
    private static List<CutPoint> RestoreMinimumVertices(
        IReadOnlyList<CutPoint> path,
        List<CutPoint> simplified)
    {
        var result = new List<CutPoint>(simplified);
        while (result.Count < 3 && result.Count < path.Count)
        {
            var start = result[0];
            var end = result.Count > 0 ? result[result.Count - 1] : start;
            CutPoint? extreme = null;
            var worst = -1.0;
            foreach (var candidate in path)
            {
                if (result.Exists(kept => kept.X == candidate.X && kept.Y == candidate.Y))
                {
                    continue;
                }

                var distance = result.Count < 2
                    ? CutGeometry.Distance(candidate, start)
                    : PerpendicularDistance(candidate, start, end);
                if (distance > worst)
                {
                    worst = distance;
                    extreme = candidate;
                }
            }
            if (!extreme.HasValue)
            {
                break;
            }
            result.Add(extreme.Value);
        }
        return result;
    }

    /// <summary>
    /// Version is compared with the point's current version. This way, entries pushed before a
    /// neighbour was removed are ignored instead of being deleted from the heap.
    /// </summary>
    private struct HeapEntry
    {
        public int Index;
        public double Area;
        public int Version;
    }

    /// <summary>
    /// Works on a closed ring whose prev and next links wrap around, so there are no fixed
    /// endpoints. It removes the live point with the smallest triangle area until that smallest
    /// area reaches maxArea or only three points remain.
    /// </summary>
    public static List<CutPoint> VisvalingamWhyatt(IReadOnlyList<CutPoint> path, double maxArea)
    {
        var count = path.Count;
        if (count < 4 || maxArea <= 0)
        {
            return [.. path];
        }

        var prev = new int[count];
        var next = new int[count];
        var version = new int[count];
        var alive = new bool[count];
        for (var i = 0; i < count; i++)
        {
            prev[i] = i - 1;
            next[i] = i + 1;
            alive[i] = true;
        }
        prev[0] = count - 1;
        next[count - 1] = 0;

        double AreaOf(int i)
        {
            var a = path[prev[i]];
            var b = path[i];
            var c = path[next[i]];
            // Half the absolute cross product is the triangle area. For (0,0), (2,3), (4,0), it is
            // |2*0 - 4*3| / 2 = 6.
            return Math.Abs((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y)) / 2.0;
        }

        var heap = new List<HeapEntry>();
        // Push and Pop keep a binary min-heap on Area in a list, with the children of index k at
        // 2k+1 and 2k+2.
        void Push(HeapEntry entry)
        {
            heap.Add(entry);
            var index = heap.Count - 1;
            while (index > 0)
            {
                var parent = (index - 1) >> 1;
                if (heap[parent].Area <= heap[index].Area)
                {
                    break;
                }

                (heap[parent], heap[index]) = (heap[index], heap[parent]);
                index = parent;
            }
        }

        bool Pop(out HeapEntry top)
        {
            if (heap.Count == 0)
            {
                top = default;
                return false;
            }

            top = heap[0];
            var last = heap[heap.Count - 1];
            heap.RemoveAt(heap.Count - 1);
            if (heap.Count > 0)
            {
                heap[0] = last;
                var index = 0;
                while (true)
                {
                    var left = 2 * index + 1;
                    var right = left + 1;
                    var smallest = index;
                    if (left < heap.Count && heap[left].Area < heap[smallest].Area)
                    {
                        smallest = left;
                    }
                    if (right < heap.Count && heap[right].Area < heap[smallest].Area)
                    {
                        smallest = right;
                    }
                    if (smallest == index)
                    {
                        break;
                    }

                    (heap[smallest], heap[index]) = (heap[index], heap[smallest]);
                    index = smallest;
                }
            }
            return true;
        }

        for (var i = 0; i < count; i++)
        {
            Push(new HeapEntry { Index = i, Area = AreaOf(i), Version = 0 });
        }

        var alivePoints = count;
        while (Pop(out var entry))
        {
            var i = entry.Index;
            if (!alive[i] || entry.Version != version[i])
            {
                continue;
            }
            // The heap yields the smallest area first, so the first live entry at or above maxArea
            // ends the pass.
            if (entry.Area >= maxArea || alivePoints <= 3)
            {
                break;
            }

            alive[i] = false;
            alivePoints--;
            var left = prev[i];
            var right = next[i];
            // Unlinks the point and pushes fresh areas for both neighbours under a bumped version,
            // which makes their older entries stale.
            next[left] = right;
            prev[right] = left;
            foreach (var neighbour in new[] { left, right })
            {
                version[neighbour]++;
                Push(new HeapEntry { Index = neighbour, Area = AreaOf(neighbour), Version = version[neighbour] });
            }
        }

        var result = new List<CutPoint>();
        for (var i = 0; i < count; i++)
        {
            if (alive[i])
            {
                result.Add(path[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// The epsilon range is a fraction of the closed path length. For length 1000 with the default
    /// ratios, epsilon is searched between 0.001 and 50 over 40 halvings.
    /// </summary>
    public static List<CutPoint> ToPointCount(
        IReadOnlyList<CutPoint> path,
        int targetPoints,
        double minEpsilonRatio = 1e-06,
        double maxEpsilonRatio = 0.05,
        int iterations = 40)
    {
        if (path.Count <= Math.Max(3, targetPoints))
        {
            return [.. path];
        }

        var totalLength = CutGeometry.PathLength(path, closed: true);
        if (totalLength == 0)
        {
            return [.. path];
        }

        var low = minEpsilonRatio * totalLength;
        var high = maxEpsilonRatio * totalLength;
        // best starts as the coarsest result and is returned unchanged if no tried epsilon gets
        // down to targetPoints.
        var best = ClosedDouglasPeucker(path, high);
        for (var i = 0; i < iterations; i++)
        {
            var epsilon = (low + high) / 2.0;
            var result = ClosedDouglasPeucker(path, epsilon);
            // Too many points means epsilon must grow. Otherwise the result is recorded and a
            // smaller epsilon is tried, so best ends as the fitting result from the smallest
            // epsilon tried.
            if (result.Count > targetPoints)
            {
                low = epsilon;
            }
            else
            {
                best = result;
                high = epsilon;
            }
        }
        return best;
    }

    /// <summary>
    /// When TargetPoints is set, EpsilonRatio is ignored. With default options and a closed length
    /// of 2000, the single pass uses epsilon 0.00055 * 2000 = 1.1.
    /// </summary>
    public static List<CutPoint> Simplify(IReadOnlyList<CutPoint> path, SimplifyOptions? options = null)
    {
        options ??= new SimplifyOptions();
        var simplified = options.MaxArea > 0
            ? VisvalingamWhyatt(path, options.MaxArea)
            : [.. path];
        if (options.TargetPoints is { } target)
        {
            simplified = ToPointCount(simplified, target);
        }
        else if (options.EpsilonRatio > 0)
        {
            simplified = ClosedDouglasPeucker(simplified, options.EpsilonRatio * CutGeometry.PathLength(simplified, closed: true));
        }
        return simplified;
    }
}
