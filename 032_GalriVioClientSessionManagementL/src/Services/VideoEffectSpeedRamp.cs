/*
 * Turns speed segments over a clip into a list whose speed changes ramp in steps instead of
 * jumping. Segments are clipped to the clip, trimmed where they overlap, padded with normal speed
 * and merged when adjacent scales match. Each boundary then becomes a run of short steps blending
 * the neighbouring scales, and normal-speed pieces are dropped.
 */
using GalriVio.Client.VideoProcessorLibrary.Models;

namespace GalriVio.Client.SessionManagementLibrary.Services;

internal static class VideoEffectSpeedRamp
{
	internal const double DefaultRampSeconds = 0.5;
	internal const int DefaultSteps = 6;
	private const double Eps = 1e-6;

	internal static List<SpeedSegment> Apply(IReadOnlyList<SpeedSegment> segments, double clipLen, double rampSeconds = DefaultRampSeconds, int steps = DefaultSteps)
	{
		// Trivial or invalid input returns an unchanged copy.
		if (segments.Count == 0 || clipLen <= 0 || rampSeconds <= 0 || steps < 2)
			return segments.ToList();

		var parts = new List<(double Start, double End, double Scale)>();
		var cur = 0.0;

		foreach (var seg in segments.Where(s => s.SpeedFactor > 0).OrderBy(s => s.StartSec))
		{
			var s = Math.Max(Math.Max(0.0, seg.StartSec), cur);
			var e = Math.Min(clipLen, seg.EndSec);

			if (e - s <= Eps)
				continue;

			if (s - cur > Eps)
				parts.Add((cur, s, 1.0));

			// Speeds are kept as reciprocals, so a factor of 2 becomes a scale of 0.5, and are
			// converted back in ToSpeedSegments.
			parts.Add((s, e, 1.0 / seg.SpeedFactor));
			cur = e;
		}

		if (clipLen - cur > Eps)
			parts.Add((cur, clipLen, 1.0));

		var merged = new List<(double Start, double End, double Scale)>();

		foreach (var p in parts)
		{
			if (merged.Count > 0 && Math.Abs(merged[^1].Scale - p.Scale) < Eps && Math.Abs(merged[^1].End - p.Start) < Eps)
				merged[^1] = (merged[^1].Start, p.End, p.Scale);
			else
				merged.Add(p);
		}

		if (merged.Count < 2)
			return ToSpeedSegments(merged);

		// Second pass: extend each transition into a ramp, consuming half the ramp
		// duration from each segment. Clamp to 2x the shorter neighbour so a plateau
		// is always preserved when the neighbours are long enough for a true ramp.
		var result = new List<(double Start, double End, double Scale)>();
		var pos = merged[0].Start;

		for (var i = 0; i < merged.Count; i++)
		{
			var (_, nextEnd, nextScale) = merged[i];

			if (i == merged.Count - 1)
			{
				result.Add((pos, nextEnd, nextScale));
				break;
			}

			var (curStart, curEnd, curScale) = merged[i + 1];
			var boundary = nextEnd;
			// With rampSeconds 0.5 and neighbours of 1.0s and 0.2s, effRamp is min(0.5, 0.4) =
			// 0.4, spanning 0.2s on each side of the boundary.
			var effRamp = Math.Min(rampSeconds, 2.0 * Math.Min(boundary - pos, curEnd - curStart));

			if (effRamp <= Eps)
			{
				result.Add((pos, boundary, nextScale));
				pos = boundary;

				continue;
			}

			var rampStart = boundary - effRamp / 2.0;

			if (rampStart - pos > Eps)
				result.Add((pos, rampStart, nextScale));

			for (var k = 0; k < steps; k++)
			{
				var s = rampStart + effRamp * k / steps;
				var e = rampStart + effRamp * (k + 1) / steps;
				// t is each step's midpoint as a fraction of the ramp, so six steps land at 1/12,
				// 3/12 and so on up to 11/12.
				var t = ((s + e) / 2.0 - rampStart) / effRamp;
				result.Add((s, e, nextScale + (curScale - nextScale) * t));
			}

			pos = boundary + effRamp / 2.0;
		}

		return ToSpeedSegments(result);
	}

	private static List<SpeedSegment> ToSpeedSegments(IEnumerable<(double Start, double End, double Scale)> parts)
	{
		return parts
			.Where(r => r.End - r.Start > Eps && Math.Abs(r.Scale - 1.0) > Eps)
			.Select(r => new SpeedSegment(r.Start, r.End, 1.0 / r.Scale))
			.ToList();
	}
}
