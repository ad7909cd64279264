/*
 * Builds the CSS color strings used to style booth screens from six color settings. The
 * constructor loads them once, and LoadColors can be called again to refresh. Each setting is read
 * through LoadColorEntry, and a missing or unreadable entry falls back to the built-in purple and
 * pink theme. ApplySurface first resets every surface value to its dark defaults. It then applies
 * the background entry and, if that color is light, swaps text, cards, glass and overlays to
 * dark-on-light values. Hex colors are parsed into "r, g, b" triples by ToRgbTuple, which IsLight
 * and Fade share.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

public sealed class BoothPalette
{
    /// <summary>
    /// Same triple ToRgbTuple gives for "#B692F6" (B6=182, 92=146, F6=246); used when the primary
    /// color is not parseable hex.
    /// </summary>
    private const string DefaultAccentRgb = "182, 146, 246";
    private const string DefaultBgSolid = "#1A0A2E";
    /// <summary>
    /// Returned by Fade whenever its input cannot be parsed, so a derived second background color
    /// is never empty.
    /// </summary>
    private const string DefaultBgDeep = "#0C0A1D";

    /// <summary>
    /// These initial values equal the fallbacks LoadColors and ApplySurface assign, but the
    /// constructor overwrites them all straight away.
    /// </summary>
    private string _primary = "#B692F6";
    private string _accentRgb = DefaultAccentRgb;
    private string _secondary = "#F9A8D4";
    private string _primaryFill = "#B692F6";
    private string _secondaryFill = "#F9A8D4";
    private string _buttonText = "#FFFFFF";
    private string _accentGradient = "linear-gradient(135deg, #F9A8D4, #B692F6)";
    private string _ctaGradient = "linear-gradient(135deg, #F9A8D4, #fff 40%, #B692F6)";
    private string _buttonBg = "linear-gradient(135deg, #FF6B81, #F43F5E)";
    private string _bg = "radial-gradient(ellipse at 30% 50%, #3E1C96 0%, #1A0A2E 70%, #0C0A1D 100%)";
    private string _bgSolid = DefaultBgSolid;
    private string _pinModalBg = "linear-gradient(180deg, #2D1248 0%, #1A0A2E 100%)";
    private string _countdown = "#F472B6";
    private string _textPrimary = "#ffffff";
    private string _textSecondary = "rgba(255,255,255,0.50)";
    private string _textMuted = "rgba(255,255,255,0.30)";
    private string _cardBg = "rgba(255,255,255,0.06)";
    private string _cardBorder = "rgba(255,255,255,0.10)";
    private string _cardBorderHover = "rgba(255,255,255,0.25)";
    private string _glass = "rgba(255,255,255,0.08)";
    private string _glassStrong = "rgba(255,255,255,0.15)";
    private string _overlay = "rgba(0,0,0,0.60)";
    private string _overlayLight = "rgba(0,0,0,0.40)";

    private readonly ISettingsService _settings;

    public BoothPalette(ISettingsService settings)
    {
        _settings = settings;
        LoadColors();
    }

    /// <summary>
    /// Derived from text color rather than stored: only the light branch of ApplySurface sets
    /// "#0A0A0A", and the check is an exact, case-sensitive string comparison.
    /// </summary>
    public bool IsLightSurface => _textPrimary != "#ffffff";

    public string AccentGradient => _accentGradient;
    public string AccentRgb => _accentRgb;
    public string Bg => _bg;
    public string BgSolid => _bgSolid;
    public string ButtonBg => _buttonBg;
    public string ButtonText => _buttonText;
    public string CardBg => _cardBg;
    public string CardBorder => _cardBorder;
    public string CardBorderHover => _cardBorderHover;
    public string Countdown => _countdown;
    public string CtaGradient => _ctaGradient;
    public string Glass => _glass;
    public string GlassStrong => _glassStrong;
    public string Overlay => _overlay;
    public string OverlayLight => _overlayLight;
    public string PinModalBg => _pinModalBg;
    public string Primary => _primary;
    public string PrimaryFill => _primaryFill;
    public string Secondary => _secondary;
    public string SecondaryFill => _secondaryFill;
    public string TextMuted => _textMuted;
    public string TextPrimary => _textPrimary;
    public string TextSecondary => _textSecondary;

    /// <summary>
    /// Safe to call repeatedly, because every field is reassigned on each call and no value from an
    /// earlier load survives.
    /// </summary>
    public void LoadColors()
    {
        var primary = LoadColorEntry("UIColorsPrimary");
        var secondary = LoadColorEntry("UIColorsSecondary");
        var buttonBg = LoadColorEntry("UIColorsButtonBG");
        var buttonText = LoadColorEntry("UIColorsButtonText");
        var background = LoadColorEntry("UIColorsBackground");
        var countdown = LoadColorEntry("UIColorsCountdown");

        _countdown = countdown?.Color1 ?? "#F472B6";
        // ApplySurface resets all surface fields before applying the background, so a removed
        // background setting returns the dark defaults.
        ApplySurface(background);

        var primaryColor = primary?.Color1 ?? "#B692F6";
        var secondaryColor = secondary?.Color1 ?? "#F9A8D4";

        _primary = primaryColor;
        // Example: "#B692F6" gives "182, 146, 246", while a value such as "rgb(1,2,3)" fails
        // parsing and yields DefaultAccentRgb.
        _accentRgb = ToRgbTuple(primaryColor, DefaultAccentRgb);
        _secondary = secondaryColor;
        _primaryFill = BuildFill(primary, "#B692F6");
        _secondaryFill = BuildFill(secondary, "#F9A8D4");
        _buttonText = buttonText?.Color1 ?? "#FFFFFF";
        // Both gradients run secondary to primary and use only Color1 of each entry, even when
        // that entry is itself a gradient; BuildFill covers the full fill.
        _accentGradient = $"linear-gradient(135deg, {secondaryColor}, {primaryColor})";
        _ctaGradient = $"linear-gradient(135deg, {secondaryColor}, #fff 40%, {primaryColor})";

        // Three cases: no setting gives the default pink gradient, solid uses Color1, and anything
        // else builds a 135° gradient with per-color defaults.
        if (buttonBg == null)
        {
            _buttonBg = "linear-gradient(135deg, #FF6B81, #F43F5E)";
        }
        else if (buttonBg.FillType == ColorFillType.Solid)
        {
            _buttonBg = buttonBg.Color1 ?? "#FF6B81";
        }
        else
        {
            var c1 = buttonBg.Color1 ?? "#FF6B81";
            var c2 = buttonBg.Color2 ?? "#F43F5E";
            _buttonBg = $"linear-gradient(135deg, {c1}, {c2})";
        }
    }

    /// <summary>
    /// Null keeps every default just set. Otherwise Color1 becomes the solid background, and
    /// lightness is judged on Color1 alone.
    /// </summary>
    private void ApplySurface(ColorSettingEntry? bg)
    {
        _bg = "radial-gradient(ellipse at 30% 50%, #3E1C96 0%, #1A0A2E 70%, #0C0A1D 100%)";
        _bgSolid = DefaultBgSolid;
        _pinModalBg = "linear-gradient(180deg, #2D1248 0%, #1A0A2E 100%)";
        _textPrimary = "#ffffff";
        _textSecondary = "rgba(255,255,255,0.50)";
        _textMuted = "rgba(255,255,255,0.30)";
        _cardBg = "rgba(255,255,255,0.06)";
        _cardBorder = "rgba(255,255,255,0.10)";
        _cardBorderHover = "rgba(255,255,255,0.25)";
        _glass = "rgba(255,255,255,0.08)";
        _glassStrong = "rgba(255,255,255,0.15)";
        _overlay = "rgba(0,0,0,0.60)";
        _overlayLight = "rgba(0,0,0,0.40)";
        if (bg == null) return;

        var c1 = bg.Color1 ?? DefaultBgSolid;
        _bgSolid = c1;
        var light = IsLight(c1);
        // A missing Color2 is derived by scaling Color1. Light colors keep 88%, dark ones 45%.
        // Example: "#1A0A2E" is (26,10,46); 0.45 gives 11.7, 4.5 and 20.7. Math.Round rounds half
        // to even, so these become 12, 4 and 21, giving "#0C0415".
        var c2 = bg.Color2 ?? Fade(c1, light ? 0.88 : 0.45);

        // A solid fill still renders as a radial gradient from Color1 to Color2 (or its faded
        // derivative), not as one flat color.
        if (bg.FillType == ColorFillType.Solid)
        {
            _bg = $"radial-gradient(ellipse at 30% 50%, {c1} 0%, {c2} 100%)";
            _pinModalBg = $"linear-gradient(180deg, {c1} 0%, {c2} 100%)";
        }
        else
        {
            // Radial selects an ellipse gradient; every other gradient type falls through to a
            // 135° linear gradient.
            _bg = bg.GradientType == ColorGradientType.Radial
                ? $"radial-gradient(ellipse at 30% 50%, {c1}, {c2})"
                : $"linear-gradient(135deg, {c1}, {c2})";
            _pinModalBg = $"linear-gradient(180deg, {c1} 0%, {c2} 100%)";
        }

        // Only light backgrounds switch text, cards, glass and overlays to dark-on-light values.
        // Dark ones keep the dark defaults set above.
        if (!light) return;

        _textPrimary = "#0A0A0A";
        _textSecondary = "rgba(0,0,0,0.60)";
        _textMuted = "rgba(0,0,0,0.45)";
        _cardBg = "rgba(0,0,0,0.04)";
        _cardBorder = "rgba(0,0,0,0.12)";
        _cardBorderHover = "rgba(0,0,0,0.28)";
        _glass = "rgba(0,0,0,0.06)";
        _glassStrong = "rgba(0,0,0,0.12)";
        _overlay = "rgba(0,0,0,0.45)";
        _overlayLight = "rgba(0,0,0,0.30)";
    }

    /// <summary>
    /// Weighted luma over 255 with a 0.6 threshold. "#FFFFFF" scores 1.0 and is light. "#1A0A2E"
    /// scores (7.774+5.87+5.244)/255 ≈ 0.074 and is dark. Unparseable input counts as dark.
    /// </summary>
    private static bool IsLight(string hex)
    {
        var rgb = ToRgbTuple(hex, "");
        // An empty fallback makes an empty result mean "not parseable hex".
        if (rgb.Length == 0)
        {
            return false;
        }

        var parts = rgb.Split(',');
        if (parts.Length != 3)
        {
            return false;
        }

        try
        {
            var r = int.Parse(parts[0].Trim());
            var g = int.Parse(parts[1].Trim());
            var b = int.Parse(parts[2].Trim());
            var luma = (0.299 * r + 0.587 * g + 0.114 * b) / 255.0;
            return luma > 0.6;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Multiplies each channel by factor, so a factor below 1 darkens. Results are clamped to 0–255
    /// and written as uppercase hex via X2.
    /// </summary>
    private static string Fade(string hex, double factor)
    {
        var rgb = ToRgbTuple(hex, "");
        if (rgb.Length == 0)
        {
            return DefaultBgDeep;
        }

        var parts = rgb.Split(',');
        if (parts.Length != 3)
        {
            return DefaultBgDeep;
        }

        try
        {
            var r = (int)Math.Round(int.Parse(parts[0].Trim()) * factor);
            var g = (int)Math.Round(int.Parse(parts[1].Trim()) * factor);
            var b = (int)Math.Round(int.Parse(parts[2].Trim()) * factor);
            return $"#{Math.Clamp(r,0,255):X2}{Math.Clamp(g,0,255):X2}{Math.Clamp(b,0,255):X2}";
        }
        catch
        {
            return DefaultBgDeep;
        }
    }

    /// <summary>
    /// Any exception from the settings service, for a missing key or a value of another type,
    /// becomes null, which callers treat as "use the default".
    /// </summary>
    private ColorSettingEntry? LoadColorEntry(string key)
    {
        try
        {
            return _settings.GetValue<ColorSettingEntry>(key);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Accepts "#RGB", "#RRGGBB" and eight digits, where the first two are dropped as a leading
    /// alpha byte. Example: "#F0A" expands to "FF00AA", giving "255, 0, 170". Other lengths or
    /// non-hex digits, which make Convert.ToInt32 throw, return fallback.
    /// </summary>
    private static string ToRgbTuple(string hex, string fallback)
    {
        if (string.IsNullOrWhiteSpace(hex))
        {
            return fallback;
        }

        var value = hex.Trim().TrimStart('#');
        if (value.Length == 8)
        {
            value = value[2..];
        }

        if (value.Length == 3)
        {
            value = $"{value[0]}{value[0]}{value[1]}{value[1]}{value[2]}{value[2]}";
        }

        if (value.Length != 6)
        {
            return fallback;
        }

        try
        {
            var r = Convert.ToInt32(value[..2], 16);
            var g = Convert.ToInt32(value.Substring(2, 2), 16);
            var b = Convert.ToInt32(value.Substring(4, 2), 16);
            return $"{r}, {g}, {b}";
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>
    /// Solid gives Color1. A gradient replaces each missing color with fallback, then uses radial
    /// only for the Radial type, as a circle unlike the background's ellipse, and 135° linear
    /// otherwise.
    /// </summary>
    private static string BuildFill(ColorSettingEntry? entry, string fallback)
    {
        if (entry == null) return fallback;
        if (entry.FillType == ColorFillType.Solid)
        {
            return entry.Color1 ?? fallback;
        }

        var c1 = entry.Color1 ?? fallback;
        var c2 = entry.Color2 ?? fallback;
        if (entry.GradientType != ColorGradientType.Radial)
        {
            return $"linear-gradient(135deg, {c1}, {c2})";
        }

        return $"radial-gradient(circle, {c1}, {c2})";
    }
}
