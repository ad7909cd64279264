using GalriVio.Client.CaptureLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.Helpers
{
    /// <summary>
    /// Shutter speed rules for DSLR bodies: a Bulb shutter holds the shutter open for as long as
    /// the release is pressed, which a booth shot cannot do, so a camera left on Bulb is moved to a
    /// timed speed it offers.
    /// </summary>
    public static class DslrShutterSpeedPolicy
    {
        /// <summary>
        /// True when the shutter value names Bulb ("Bulb", "BULB", "B"). Matching ignores case;
        /// null or empty is not Bulb.
        /// </summary>
        public static bool IsBulbValue(string? value)
            => !string.IsNullOrEmpty(value)
               && (value.Trim().Equals("B", StringComparison.OrdinalIgnoreCase)
                   || value.Contains("BULB", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The change that moves the camera off a Bulb shutter: the first timed value the camera
        /// offers, in its own order. Null when the shutter is not Bulb, cannot be written, or no
        /// timed value is offered.
        /// </summary>
        public static DslrRawEscape? Resolve(DslrSettingDescriptor? shutter)
        {
            if (shutter is null || shutter.IsReadOnly) return null;
            if (!IsBulbValue(shutter.CurrentValue)) return null;

            var target = shutter.AvailableValues?.FirstOrDefault(v => !string.IsNullOrEmpty(v) && !IsBulbValue(v));
            if (target is null) return null;

            return new DslrRawEscape(shutter.Key, shutter.CurrentValue!, target);
        }
    }
}
