using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SessionManagementLibrary.Services;

/// <summary>
/// Fits recorded video effect segments to the length of the clip they are applied to.
/// </summary>
internal static class VideoEffectSegmentClipRule
{
	/// <summary>
	/// Returns copies of the segments limited to 0..clipLen, in the same order. Segments that
	/// start at or after the clip end (or have no length left) are dropped; droppedCount and
	/// clampedCount tell how many were dropped and how many were shortened.
	/// </summary>
	internal static List<VideoEffectSegment> ClampToClip(IReadOnlyList<VideoEffectSegment> segments, double clipLen, out int droppedCount, out int clampedCount)
	{
		droppedCount = 0;
		clampedCount = 0;
		var result = new List<VideoEffectSegment>();
		if (segments == null)
			return result;

		foreach (var seg in segments)
		{
			if (seg == null)
				continue;

			var start = Math.Max(0.0, seg.Start);
			var end = Math.Min(clipLen, seg.End);
			if (end <= start)
			{
				droppedCount++;
				continue;
			}

			if (start != seg.Start || end != seg.End)
				clampedCount++;

			result.Add(new VideoEffectSegment { Start = start, End = end, Effect = seg.Effect, Factor = seg.Factor });
		}

		return result;
	}
}
