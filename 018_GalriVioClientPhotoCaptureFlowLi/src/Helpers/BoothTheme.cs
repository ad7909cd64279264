/*
 * Turns color settings into CSS values and style fragments for the booth screens. Every color read
 * except `ThemeName` goes through `Entry`, so a failed or missing setting produces a built-in hex
 * fallback instead of an exception. Nothing is cached: every call reads the settings again, and
 * `TitleCss`, `CtaTextStyle` and `AccentGradientCss` chain into further reads. `HexToRgbTuple`
 * converts a hex color into an "r, g, b" string for use inside CSS functions.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers;

/// <summary>
/// Theme colors sourced from ISettingsService at runtime, with built-in fallbacks.
/// </summary>
public static class BoothTheme
{
    /// <summary>
    /// Any exception from `GetValue`, such as a wrong stored type, is swallowed and becomes null,
    /// so callers treat a failed read exactly like an absent entry.
    /// </summary>
    private static ColorSettingEntry? Entry(ISettingsService s, string key)
    {
        try { return s.GetValue<ColorSettingEntry>(key); }
        catch { return null; }
    }

    public static string BackgroundColor(ISettingsService s) => Entry(s, "UIColorsBackground")?.Color1 ?? "#3E1C96";
    public static string BackgroundColor2(ISettingsService s) => Entry(s, "UIColorsBackground")?.Color2 ?? "#0C0A1D";
    public static string PrimaryColor(ISettingsService s) => Entry(s, "UIColorsPrimary")?.Color1 ?? "#B692F6";
    public static string SecondaryColor(ISettingsService s) => Entry(s, "UIColorsSecondary")?.Color1 ?? "#F9A8D4";
    public static string ButtonTextColor(ISettingsService s) => Entry(s, "UIColorsButtonText")?.Color1 ?? "#FFFFFF";
    public static string ButtonBgColor(ISettingsService s) => Entry(s, "UIColorsButtonBG")?.Color1 ?? "#9E77ED";
    public static string CountdownColor(ISettingsService s) => Entry(s, "UIColorsCountdown")?.Color1 ?? "#F472B6";

    /// <summary>
    /// With no entry, this returns the ellipse radial gradient. A Solid fill returns `Color1`
    /// alone. A Radial gradient gives "radial-gradient(circle, c1, c2)". Any other gradient type
    /// becomes a linear gradient.
    /// </summary>
    public static string BackgroundColorStyle(ISettingsService s)
    {
        var e = Entry(s, "UIColorsBackground");
        if (e == null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
        if (e.FillType == ColorFillType.Solid) return e.Color1 ?? "#3E1C96";
        if (e.GradientType == ColorGradientType.Radial)
            return $"radial-gradient(circle, {e.Color1 ?? "#3E1C96"}, {e.Color2 ?? "#0C0A1D"})";
        return $"linear-gradient({e.Color1 ?? "#3E1C96"}, {e.Color2 ?? "#0C0A1D"})";
    }

    /// <summary>
    /// Any fill other than Solid becomes a fixed 135° linear gradient, regardless of
    /// `GradientType`. Its second fallback, #6941C6, differs from the background's.
    /// </summary>
    public static string ButtonBgCss(ISettingsService s)
    {
        var e = Entry(s, "UIColorsButtonBG");
        if (e == null) return "#9E77ED";
        if (e.FillType != ColorFillType.Solid)
            return $"linear-gradient(135deg, {e.Color1 ?? "#9E77ED"}, {e.Color2 ?? "#6941C6"})";
        return e.Color1 ?? "#9E77ED";
    }

    public static string CtaGradientCss(ISettingsService s)
    {
        var c1 = Entry(s, "UIColorsSecondary")?.Color1 ?? "#F9A8D4";
        var c3 = Entry(s, "UIColorsPrimary")?.Color1 ?? "#B692F6";
        // The gradient runs from the secondary color through white at 40% to the primary color.
        return $"linear-gradient(135deg, {c1}, #fff 40%, {c3})";
    }

    public static string AccentGradientCss(ISettingsService s)
    {
        var c1 = Entry(s, "UIColorsSecondary")?.Color1 ?? "#F9A8D4";
        var c3 = Entry(s, "UIColorsPrimary")?.Color1 ?? "#B692F6";
        return $"linear-gradient(135deg, {c1}, {c3})";
    }

    public static string CtaTextStyle(ISettingsService s)
    {
        // When the title value contains "gradient(", the gradient is painted through the text
        // using background clipping with a transparent fill. Otherwise the solid color is set for
        // both `color` and the webkit fill.
        var c = TitleCss(s);
        return c.Contains("gradient(", StringComparison.Ordinal)
            ? $"background: {c}; -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;"
            : $"color: {c}; -webkit-text-fill-color: {c};";
    }

    public static string TitleCss(ISettingsService s)
    {
        // A missing or Solid primary entry yields its `Color1`; a gradient primary yields the
        // secondary-to-primary accent gradient, and the primary's `Color2` is not used.
        var e = Entry(s, "UIColorsPrimary");
        return e == null || e.FillType == ColorFillType.Solid
            ? e?.Color1 ?? "#B692F6"
            : AccentGradientCss(s);
    }

    /// <summary>
    /// Unlike the color readers, this calls `GetValue` directly, so an exception from it reaches
    /// the caller.
    /// </summary>
    public static string? ThemeName(ISettingsService s) => s.GetValue<string?>("UIColorsTheme");
    public static string? PrimaryColor1Raw(ISettingsService s) => Entry(s, "UIColorsPrimary")?.Color1;

    /// <summary>
    /// For example, "#abc" expands to "aabbcc" and returns "170, 187, 204". An eight-digit value
    /// uses only its first six digits. Null, non-hex input or four to five digits throws inside the
    /// try and returns the fallback.
    /// </summary>
    public static string HexToRgbTuple(string hex)
    {
        try
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3) hex = $"{hex[0]}{hex[0]}{hex[1]}{hex[1]}{hex[2]}{hex[2]}";
            var r = Convert.ToInt32(hex.Substring(0, 2), 16);
            var g = Convert.ToInt32(hex.Substring(2, 2), 16);
            var b = Convert.ToInt32(hex.Substring(4, 2), 16);
            return $"{r}, {g}, {b}";
        }
        catch { return "182, 146, 246"; } // Fallback RGB for #B692F6
    }
}
