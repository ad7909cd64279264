using GalriVio.Client.CaptureLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.Helpers
{
    /// <summary>
    /// Image quality rules for DSLR bodies: RAW (unprocessed) qualities are not used for booth
    /// shots, so a camera left on RAW is moved to a JPEG quality it offers.
    /// </summary>
    public static class DslrImageQualityPolicy
    {
        /// <summary>
        /// True when the quality value names a RAW format, alone or with a JPEG (e.g. "RAW",
        /// "RAW + L", "CRAW", "NEF (RAW)"). Matching ignores case; null or empty is not RAW.
        /// </summary>
        public static bool IsRawValue(string? value)
            => !string.IsNullOrEmpty(value)
               && value.Contains("RAW", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The change that moves the camera off a RAW quality: the first non-RAW value the camera
        /// offers, in its own order. Null when the quality is not RAW, cannot be written, or no
        /// non-RAW value is offered.
        /// </summary>
        public static DslrRawEscape? Resolve(IDslrAdvancedSettings? settings)
        {
            var quality = settings?.ImageQuality;
            if (quality is null || quality.IsReadOnly) return null;
            if (!IsRawValue(quality.CurrentValue)) return null;

            var target = quality.AvailableValues?.FirstOrDefault(v => !string.IsNullOrEmpty(v) && !IsRawValue(v));
            if (target is null) return null;

            return new DslrRawEscape(quality.Key, quality.CurrentValue!, target);
        }
    }
}
