/*
 * Maps time along a robot recording to time in the output video, where slow-motion segments play
 * Factor times longer and everything else plays at normal speed. OutputSeconds goes from robot
 * time to output length and RobotTimeAt goes back; Resolve pins segment bounds to the elapsed
 * times of numbered points, and Stretched rescales every time.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

public sealed class VideoTimeline
{
    public double RecordStartSeconds { get; set; }
    public double? RecordEndSeconds { get; set; }
    public int? RecordUntilPointIndex { get; set; }
    /// <summary>
    /// Used only when there are no segments.
    /// </summary>
    public double? DefaultFactor { get; set; }
    public List<SlowMotionSegment> Segments { get; set; } = new();

    /// <summary>
    /// Each segment's overlap with the record span adds (Factor − 1) times its length. Example:
    /// span 0–10 s and a segment 2–4 s at factor 4 give 10 + 2 × 3 = 16 s.
    /// </summary>
    public double OutputSeconds(double recordEndSeconds)
    {
        double end = RecordEndSeconds ?? recordEndSeconds;
        double start = RecordStartSeconds;
        if (end <= start) return 0;
        if (Segments.Count == 0) return (end - start) * (DefaultFactor ?? 1);

        double total = end - start;
        foreach (var segment in Segments)
        {
            double a = Math.Max(start, segment.FromSeconds);
            double b = Math.Min(end, segment.ToSeconds);
            if (b > a) total += (b - a) * (segment.Factor - 1);
        }
        return total;
    }

    /// <summary>
    /// Returns a new timeline with every time multiplied by factor; factors and point indices are
    /// copied, and a null end stays null.
    /// </summary>
    public VideoTimeline Stretched(double factor)
    {
        if (factor <= 0) throw new ArgumentOutOfRangeException(nameof(factor));

        var stretched = new VideoTimeline
        {
            RecordStartSeconds = RecordStartSeconds * factor,
            RecordEndSeconds = RecordEndSeconds * factor,
            RecordUntilPointIndex = RecordUntilPointIndex,
            DefaultFactor = DefaultFactor
        };

        foreach (var segment in Segments)
            stretched.Segments.Add(new SlowMotionSegment
            {
                FromSeconds = segment.FromSeconds * factor,
                ToSeconds = segment.ToSeconds * factor,
                Factor = segment.Factor,
                FromPointIndex = segment.FromPointIndex,
                ToPointIndex = segment.ToPointIndex
            });

        return stretched;
    }

    /// <summary>
    /// Works on a copy; a bound is replaced only when its point index is set and found in the map,
    /// while record start and end stay as they are.
    /// </summary>
    public VideoTimeline Resolve(IReadOnlyDictionary<int, double> pointElapsedSeconds)
    {
        if (pointElapsedSeconds is null) throw new ArgumentNullException(nameof(pointElapsedSeconds));

        var resolved = Stretched(1);
        foreach (var segment in resolved.Segments)
        {
            if (segment.FromPointIndex is int f && pointElapsedSeconds.TryGetValue(f, out var fromSeconds))
                segment.FromSeconds = fromSeconds;

            if (segment.ToPointIndex is int t && pointElapsedSeconds.TryGetValue(t, out var toSeconds))
                segment.ToSeconds = toSeconds;
        }
        return resolved;
    }

    public double RobotTimeAt(double outputSeconds, double recordEndSeconds)
    {
        double end = RecordEndSeconds ?? recordEndSeconds;
        double current = RecordStartSeconds;
        double remaining = Math.Max(0, outputSeconds);

        if (Segments.Count == 0)
            return Math.Min(end, current + remaining / (DefaultFactor ?? 1));

        // Sorted by start so the walk consumes gaps one output second per robot second and slowed
        // spans Factor output seconds per robot second. Example: start 0, segment 2–4 s at factor
        // 4, output 5 s: the gap uses 2, leaving 3 inside, giving 2 + 3/4 = 2.75 s.
        var ordered = new List<SlowMotionSegment>(Segments);
        ordered.Sort((x, y) => x.FromSeconds.CompareTo(y.FromSeconds));
        foreach (var segment in ordered)
        {
            double from = Math.Max(current, segment.FromSeconds);
            double to = Math.Min(end, segment.ToSeconds);
            if (to <= from) continue;

            if (from > current)
            {
                double normal = from - current;
                if (remaining <= normal) return current + remaining;
                remaining -= normal;
                current = from;
            }

            double extended = (to - from) * segment.Factor;
            if (remaining <= extended) return current + remaining / segment.Factor;
            remaining -= extended;
            current = to;
        }

        return Math.Min(end, current + remaining);
    }
}

public sealed class SlowMotionSegment
{
    public double FromSeconds { get; set; }
    public double ToSeconds { get; set; }
    public double Factor { get; set; } = 4;
    public int? FromPointIndex { get; set; }
    public int? ToPointIndex { get; set; }
}
