/*
 * Writes and reads a plain-text cutter command stream. The stream is an IN header with VER and KP
 * tokens, then U (pen up) and D (pen down) moves with integer coordinates, then an @ terminator.
 * Encode turns paths and an optional park point into this text. Parse rebuilds a PltDocument from
 * it, folding the repeated first point that Encode writes for each path back into a single point.
 * PltStats summarises a document's cut and travel lengths.
 */
namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

public sealed class PltException : Exception
{
    public PltException(string message) : base(message)
    {
    }
}

public sealed class PltDocument
{
    public const string DefaultVersion = "0.1.0";

    public string Version { get; init; } = DefaultVersion;
    public int KnifePressure { get; init; }

    public IReadOnlyList<IReadOnlyList<CutPoint>> Paths { get; init; } = Array.Empty<IReadOnlyList<CutPoint>>();

    public CutPoint? Park { get; init; }

    /// <summary>
    /// A move token is U or D followed by two signed integers joined by a comma, with nothing else
    /// in the token.
    /// </summary>
    private static readonly Regex Move = new Regex(
        @"^([UD])(-?\d+),(-?\d+)$",
        RegexOptions.CultureInvariant);

    private static string FormatPoint(CutPoint point)
    {
        // NaN fails the first test because NaN never equals itself. Infinity passes that test
        // because its floor is infinity, hence the separate checks. For example, the point (12,
        // 34) is written as "34,12".
        if (point.X != Math.Floor(point.X) || point.Y != Math.Floor(point.Y) ||
            double.IsInfinity(point.X) || double.IsInfinity(point.Y))
        {
            throw new PltException($"Kesim koordinatlari tam sayi olmali, gelen x={point.X}, y={point.Y}");
        }

        // PixCut kayıt ederken y'yi başta, x'i arkada veriyor.
        return ((long)point.Y).ToString(CultureInfo.InvariantCulture) + "," +
               ((long)point.X).ToString(CultureInfo.InvariantCulture);
    }

    private static void AppendPoint(StringBuilder builder, string move, CutPoint point)
    {
        builder.Append(move).Append(FormatPoint(point));
    }

    public static string Encode(
        int knifePressure,
        IEnumerable<IReadOnlyList<CutPoint>> paths,
        CutPoint? park,
        string version = DefaultVersion)
    {
        if (knifePressure < 0)
        {
            throw new PltException($"Bicak basinci negatif olmayan tam sayi olmali, gelen {knifePressure}");
        }

        var builder = new StringBuilder();
        builder.Append("IN VER").Append(version).Append(" KP").Append(knifePressure.ToString(CultureInfo.InvariantCulture));
        foreach (var cutPath in paths)
        {
            if (cutPath.Count == 0)
            {
                continue;
            }
            // Each path is lifted to its first point and then cut through every point, including
            // that first one again. This means a one-point path still gets a down move.
            AppendPoint(builder, " U", cutPath[0]);
            foreach (var point in cutPath)
            {
                AppendPoint(builder, " D", point);
            }
        }
        if (park.HasValue)
        {
            AppendPoint(builder, " U", park.Value);
        }
        builder.Append("  @ ");
        return builder.ToString();
    }

    public static CutPoint DefaultPark { get; } = new CutPoint(0, 6476);

    public static PltDocument Parse(string text)
    {
        // A null separator array splits on any whitespace, and empty entries are dropped. Anything
        // after the @ token is ignored.
        var tokens = text.Trim().Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 0)
        {
            throw new PltException("Dosya bos");
        }
        if (tokens[0] != "IN")
        {
            throw new PltException($"Dosya IN ile acilmali, gelen \"{tokens[0]}\"");
        }

        var version = DefaultVersion;
        var knifePressure = 0;
        var hasVersion = false;
        var hasKnifePressure = false;
        var raw = new List<(List<CutPoint> Points, bool Cutting)>();
        var currentContour = -1;

        for (var i = 1; i < tokens.Length; i++)
        {
            var token = tokens[i];
            if (token == "@")
            {
                break;
            }
            else if (token.StartsWith("VER", StringComparison.Ordinal))
            {
                version = token.Substring(3);
                hasVersion = true;
            }
            else if (token.StartsWith("KP", StringComparison.Ordinal))
            {
                // NumberStyles.None admits digits only, so a sign or a value beyond int range is
                // rejected. A later VER or KP token replaces an earlier one.
                if (!int.TryParse(token.Substring(2), NumberStyles.None, CultureInfo.InvariantCulture, out var pressure))
                {
                    throw new PltException($"Hatali bicak basinci belirteci \"{token}\"");
                }
                knifePressure = pressure;
                hasKnifePressure = true;
            }
            else
            {
                var match = Move.Match(token);
                if (!match.Success)
                {
                    throw new PltException($"Taninmayan belirtec \"{token}\" (konum {i})");
                }
                // Group 2 is read as y and group 3 as x, which undoes the order FormatPoint
                // writes.
                if (!long.TryParse(match.Groups[3].Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var x)
                    || !long.TryParse(match.Groups[2].Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var y))
                {
                    throw new PltException($"Koordinat aralik disi: \"{token}\" (konum {i})");
                }
                var point = new CutPoint(x, y);
                if (match.Groups[1].Value == "U")
                {
                    raw.Add((new List<CutPoint> { point }, false));
                    currentContour = raw.Count - 1;
                }
                else
                {
                    // A D with no earlier U starts a cutting entry at that point.
                    if (currentContour < 0)
                    {
                        raw.Add((new List<CutPoint> { point }, true));
                        currentContour = raw.Count - 1;
                        continue;
                    }
                    var entry = raw[currentContour];
                    // A D at exactly the point the preceding U moved to only marks the entry as
                    // cutting. This way, Encode's "U p D p" comes back as the single point p.
                    if (!entry.Cutting && entry.Points.Count == 1 && entry.Points[0].X == point.X && entry.Points[0].Y == point.Y)
                    {
                        raw[currentContour] = (entry.Points, true);
                        continue;
                    }
                    // After a U elsewhere, that U point stays as the path's first point.
                    entry.Points.Add(point);
                    if (!entry.Cutting)
                    {
                        raw[currentContour] = (entry.Points, true);
                    }
                }
            }
        }
        if (!hasVersion)
        {
            throw new PltException("VER belirteci yok");
        }
        if (!hasKnifePressure)
        {
            throw new PltException("KP belirteci yok");
        }

        CutPoint? park = null;
        // Only a trailing pen-up entry becomes Park. Pen-up entries earlier in the stream remain
        // as one-point paths.
        if (raw.Count > 0 && !raw[raw.Count - 1].Cutting)
        {
            park = raw[raw.Count - 1].Points[0];
            raw.RemoveAt(raw.Count - 1);
        }
        var paths = new List<IReadOnlyList<CutPoint>>(raw.Count);
        foreach (var entry in raw)
        {
            paths.Add(entry.Points);
        }
        return new PltDocument { Version = version, KnifePressure = knifePressure, Paths = paths, Park = park };
    }
}

public sealed record PltStats(
    int PathCount,
    int PointCount,
    double CutLengthMm,
    double TravelLengthMm,
    (double MinX, double MinY, double MaxX, double MaxY)? Bounds)
{
    /// <summary>
    /// Scales each bounds span by 0.025, so a span of 4000 gives 100.
    /// </summary>
    public (double Width, double Height)? ExtentMm =>
        Bounds is null
            ? null
            : ((Bounds.Value.MaxX - Bounds.Value.MinX) * 0.025,
               (Bounds.Value.MaxY - Bounds.Value.MinY) * 0.025);

    /// <summary>
    /// Cut length sums the segments inside each path. Travel sums the jumps from one path's last
    /// point to the next path's first point, plus the jump to Park. Nothing is counted before the
    /// first path, and an empty path adds to PathCount but leaves the cursor where it was.
    /// </summary>
    public static PltStats Of(PltDocument document)
    {
        double cutStep = 0;
        double travelStep = 0;
        var points = 0;
        CutPoint? cursor = null;
        foreach (var cutPath in document.Paths)
        {
            points += cutPath.Count;
            for (var i = 0; i < cutPath.Count; i++)
            {
                if (i == 0)
                {
                    if (cursor is { } from)
                    {
                        travelStep += CutGeometry.Distance(from, cutPath[i]);
                    }
                }
                else
                {
                    cutStep += CutGeometry.Distance(cutPath[i - 1], cutPath[i]);
                }
            }
            if (cutPath.Count > 0)
            {
                cursor = cutPath[cutPath.Count - 1];
            }
        }
        if (document.Park is { } parked && cursor is { } last)
        {
            travelStep += CutGeometry.Distance(last, parked);
        }
        return new(document.Paths.Count, points, cutStep * 0.025, travelStep * 0.025, CutGeometry.BoundsOf(document.Paths));
    }
}
