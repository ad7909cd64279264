using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Models;

namespace GalriVio.Client.CaptureLibrary.Helpers
{
    public static class CaptureResolutionMath
    {
        /// <summary>
        /// This applies to the width, not the long edge, so a portrait 1080 × 1920 mode is filtered
        /// out.
        /// </summary>
        public const int MinOptionWidth = 1280;
        /// <summary>
        /// We expose 1280 to 4096.
        /// </summary>
        public const int MaxOptionLongEdge = 4096;
        /// <summary>
        /// IsHighResolution and both level lists share this boundary; a long edge of exactly 1920
        /// is not high-resolution.
        /// </summary>
        public const int HighResolutionLongEdge = 1920;
        private const int LowPreviewMaxEdge = 960;
        private const int NormalPreviewMaxEdge = 1920;

        public const double MinSelectableFps = 15d;

        /// <summary>
        /// Universal filter for every backend. Auto is excluded here;
        /// callers add it themselves.
        /// </summary>
        public static IReadOnlyList<CaptureResolution> FilterOptions(
            IEnumerable<CaptureResolution> reported)
        {
            // Largest pixel count comes first, with the wider mode first on a tie. 1920 × 1080 and
            // 1440 × 1440 both hold 2,073,600 pixels, so 1920 × 1080 is listed first. Distinct
            // merges repeated modes using CaptureResolution equality.
            var filtered = reported
                .Where(r =>
                    !r.IsAuto &&
                    r.Width >= MinOptionWidth &&
                    r.LongEdge <= MaxOptionLongEdge)
                .Distinct()
                .OrderByDescending(r => (long)r.Width * r.Height)
                .ThenByDescending(r => r.Width)
                .ToList();

            return filtered;
        }

        /// <summary>
        /// Given a UVC format list (backend reports what the driver says it
        /// can produce), build the sorted dropdown. Formats below
        /// <see cref="MinSelectableFps"/> are dropped.
        /// </summary>
        public static IReadOnlyList<CaptureResolution> OptionsFromFormats(
            IEnumerable<FrameFormatInfo> formats)
            => FilterOptions(formats
                .Where(f => f.Fps >= MinSelectableFps)
                .Select(f => new CaptureResolution(f.Width, f.Height)));

        /// <summary>
        /// Long-edge cap of the live preview for a quality (null = no cap).
        /// </summary>
        public static int? PreviewMaxEdge(LiveViewQuality quality) => quality switch
        {
            LiveViewQuality.Low => LowPreviewMaxEdge,
            LiveViewQuality.High => null,
            _ => NormalPreviewMaxEdge,
        };

        /// <summary>
        /// Fits a frame's preview to a quality's bucket edge without ever
        /// enlarging a frame that's already smaller than the bucket.
        /// </summary>
        public static (int Width, int Height) FitPreview(int width, int height, LiveViewQuality quality)
        {
            int longEdge = Math.Max(width, height);
            // The size comes back unchanged when the quality has no cap, the frame already fits,
            // or a side is zero or negative.
            if (PreviewMaxEdge(quality) is not int maxEdge || longEdge <= maxEdge || width <= 0 || height <= 0)
                return (width, height);

            // For 3840 × 2160 at Low, the scale is 960 / 3840 = 0.25, giving 960 × 540. Math.Max
            // stops a very thin frame from rounding a side down to 0.
            double scale = (double)maxEdge / longEdge;
            return (
                Math.Max(1, (int)Math.Round(width * scale, MidpointRounding.AwayFromZero)),
                Math.Max(1, (int)Math.Round(height * scale, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Quality levels offered for a stream of the given long edge: Low
        /// only above the low cap, Normal always, High only above 1920.
        /// </summary>
        public static IReadOnlyList<LiveViewQuality> EffectiveLevels(int streamLongEdge)
        {
            if (streamLongEdge <= 0) return [];
            var levels = new List<LiveViewQuality>(3);
            // A 960 stream gets Normal only. A 1920 stream gets Low and Normal, because High needs
            // strictly more than 1920.
            if (streamLongEdge > LowPreviewMaxEdge) levels.Add(LiveViewQuality.Low);
            levels.Add(LiveViewQuality.Normal);
            if (streamLongEdge > HighResolutionLongEdge) levels.Add(LiveViewQuality.High);
            return levels;
        }

        /// <summary>
        /// Quality levels for a backend that reports its normal-quality long
        /// edge: Low only above the low cap, Normal always, High only while
        /// the normal edge stays below 1920.
        /// </summary>
        public static IReadOnlyList<LiveViewQuality> CameraXLevels(int normalLongEdge)
        {
            if (normalLongEdge <= 0) return [];
            
            var levels = new List<LiveViewQuality>(3);
            if (normalLongEdge > LowPreviewMaxEdge) levels.Add(LiveViewQuality.Low);
            levels.Add(LiveViewQuality.Normal);
            // This runs in the opposite direction to EffectiveLevels: 1280 yields Low, Normal and
            // High, while 1920 yields only Low and Normal.
            if (normalLongEdge < HighResolutionLongEdge) levels.Add(LiveViewQuality.High);
            return levels;
        }

        /// <summary>
        /// Returns true only when a non-Auto resolution was actively
        /// requested and the backend settled on something else. Used to
        /// show the "your exact stream mode was rejected" toast.
        /// </summary>
        public static bool IsRejected(CaptureResolution requested, CaptureResolution active)
        {
            // Auto on either side never counts as a rejection, so no toast fires for it.
            if (requested.IsAuto) return false;
            if (active.IsAuto) return false; // backend said "don't care"
            return requested != active;
        }

        /// <summary>
        /// Keeps the requested resolution when the accepted ladder holds it;
        /// otherwise falls back to Auto and flags the request as rejected.
        /// </summary>
        public static (CaptureResolution resolution, bool rejected) PickFromLadder(
            CaptureResolution requested,
            IReadOnlyList<CaptureResolution> accepted)
        {
            if (requested.IsAuto)
                return (CaptureResolution.Auto, false);

            // Only an exact match counts; a close size on the ladder still falls back to Auto.
            if (!accepted.Contains(requested))
                return (CaptureResolution.Auto, true);

            return (requested, false);
        }

        /// <summary>
        /// Classifies a non-Auto resolution by its bounding long edge. Auto
        /// is NEVER high-resolution.
        /// </summary>
        public static bool IsHighResolution(CaptureResolution r)
            => !r.IsAuto && r.LongEdge > HighResolutionLongEdge;

        /// <summary>
        /// Human-facing label: the raw width × height, followed by a common
        /// name (4K, Full HD, HD) where one applies. Auto stays "Auto".
        /// </summary>
        public static string Label(CaptureResolution r)
        {
            if (r.IsAuto) return "Auto";
            // Only these exact sizes get a name, so 1920 × 1088 keeps the bare dimensions.
            string? name = (r.Width, r.Height) switch
            {
                (3840, 2160) or (4096, 2160) => "4K",
                (1920, 1080) => "Full HD",
                (1280, 720) => "HD",
                _ => null,
            };
            string dims = string.Create(CultureInfo.InvariantCulture, $"{r.Width} × {r.Height}");
            return name is null ? dims : $"{dims} ({name})";
        }

        /// <summary>
        /// Canonical storage string for the settings file: "auto" or
        /// "WIDTHxHEIGHT".
        /// </summary>
        public static string ToValue(CaptureResolution r)
            => r.IsAuto ? "auto"
             : string.Create(CultureInfo.InvariantCulture, $"{r.Width}x{r.Height}");

        /// <summary>
        /// Parses a value written by <see cref="ToValue"/>; Auto when it does not parse.
        /// </summary>
        public static CaptureResolution Parse(string? value)
        {
            TryParse(value, out var r);
            return r;
        }

        /// <summary>
        /// Parses a value written by <see cref="ToValue"/>.
        /// </summary>
        public static bool TryParse(string? value, out CaptureResolution r)
        {
            // r is Auto on every failing path, so callers can use it as the fallback.
            r = CaptureResolution.Auto;
            if (string.IsNullOrWhiteSpace(value)) return false;
            if (string.Equals(value, "auto", StringComparison.OrdinalIgnoreCase))
            {
                r = CaptureResolution.Auto;
                return true;
            }

            // The split is on lowercase 'x' only, so "1920X1080" fails. NumberStyles.None rejects
            // signs, spaces and separators, and zero sizes are refused.
            var parts = value.Split('x');
            if (parts.Length == 2
                && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int w)
                && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int h)
                && w > 0 && h > 0)
            {
                r = new CaptureResolution(w, h);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Snapshot of one UVC format.
        /// </summary>
        public readonly record struct FrameFormatInfo(
            int Width,
            int Height,
            string Subtype,
            double Fps);

        /// <summary>
        /// Deterministic picker for a format index: returns the index of the
        /// best format matching the requested resolution. <c>null</c> means
        /// "let the device driver pick whichever it prefers" (used when the
        /// user chose Auto or nothing matches).
        /// </summary>
        public static int? PickFormatIndex(
            IReadOnlyList<FrameFormatInfo> formats,
            CaptureResolution requested)
        {
            if (requested.IsAuto) return null;

            int? best = null;
            // Only exact width and height matches at 15 fps or more are considered; null comes
            // back when none qualify.
            for (int i = 0; i < formats.Count; i++)
            {
                var f = formats[i];
                if (f.Width != requested.Width || f.Height != requested.Height) continue;
                if (f.Fps < MinSelectableFps) continue;

                // On a tie the earlier index is kept, so the same list always gives the same pick.
                if (best is int b && CompareForPick(f, formats[b]) >= 0) continue;

                best = i;
            }

            return best;
        }

        /// <summary>
        /// Matching ignores case, and a null subtype is treated as empty, so it ranks last.
        /// </summary>
        private static int SubtypeRank(string subtype) => (subtype ?? "").ToUpperInvariant() switch
        {
            // Default preference when two formats share a resolution: MJPG
            // first, then NV12, then YUY2, then anything else.
            "MJPG" => 0,
            "NV12" => 1,
            "YUY2" => 2,
            _ => 3,
        };

        /// <summary>
        /// Lower rank wins. On a rank tie, prefer 30 fps or less over higher
        /// rates; beyond that, higher fps wins.
        /// </summary>
        private static int CompareForPick(FrameFormatInfo a, FrameFormatInfo b)
        {
            // A negative result means a is the better format.
            var rank = SubtypeRank(a.Subtype).CompareTo(SubtypeRank(b.Subtype));
            if (rank != 0) return rank;

            // Exactly 30 fps falls in the preferred group. MJPG 60 against MJPG 30 picks 30; 25
            // against 30 picks 30 through the higher-fps rule below.
            rank = (a.Fps > 30 ? 1 : 0).CompareTo(b.Fps > 30 ? 1 : 0);
            if (rank != 0) return rank;

            // Otherwise higher fps wins.
            return b.Fps.CompareTo(a.Fps);
        }
    }
}
