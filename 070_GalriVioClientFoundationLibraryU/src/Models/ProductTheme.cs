using System;
using System.Globalization;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Models;

/// <summary>
/// Colour scales of a product: primary (brand-primary-*, the old purple-*), accent
/// (brand-accent-*, the old coral-*) and three surface shades (sidebar). Colours are hex strings.
/// </summary>
public class ProductTheme
{
    /// <summary>Scale steps; every primary/accent scale has one colour per step, in this order.</summary>
    public static readonly int[] Steps = { 50, 100, 200, 300, 400, 500, 600, 700, 800, 900 };

    /// <summary>Purple primary and coral accent, as in the common style set (ColorsCore).</summary>
    public static ProductTheme Default { get; } = new()
    {
        Primary = new[] { "#F4F3FF", "#EBE9FE", "#D9D6FE", "#BDB4FE", "#9E77ED", "#7F56D9", "#6941C6", "#5925DC", "#4A1FB8", "#3E1C96" },
        Accent = new[] { "#FFF5F6", "#FFE4E6", "#FECDD3", "#FDA4AF", "#FF6B81", "#F43F5E", "#E11D48", "#BE123C", "#9F1239", "#881337" },
        Surface = new[] { "#53389E", "#42307D", "#2C1C5F" }
    };

    public string[] Primary { get; init; } = Array.Empty<string>();

    public string[] Accent { get; init; } = Array.Empty<string>();

    /// <summary>Surface, surface-deep, surface-deepest.</summary>
    public string[] Surface { get; init; } = Array.Empty<string>();

    /// <summary>Colour of a selected row/pill; empty = 12% of the accent.</summary>
    public string? Selected { get; init; }

    /// <summary>Text colour on accent; empty = chosen from the accent's brightness.</summary>
    public string? OnAccent { get; init; }

    /// <summary>Missing steps fall back to the default theme's.</summary>
    public string[] GetPrimaryScale() => Complete(Primary, Default.Primary);

    public string[] GetAccentScale() => Complete(Accent, Default.Accent);

    public string[] GetSurfaceScale() => Complete(Surface, Default.Surface);

    /// <summary>
    /// Text colour on the accent: the set one, else white on a dark accent-500 and near-black on a light one.
    /// </summary>
    public string GetOnAccent()
    {
        if (!string.IsNullOrWhiteSpace(OnAccent))
            return Normalize(OnAccent);

        var (r, g, b) = Parse(GetAccentScale()[5]);
        var luminance = (0.299 * r + 0.587 * g + 0.114 * b) / 255.0;
        return luminance > 0.6 ? "#101828" : "#FFFFFF";
    }

    /// <summary>"#RRGGBB" → "R G B" (CSS rgb() channel list).</summary>
    public static string ToRgbChannels(string color)
    {
        var (r, g, b) = Parse(color);
        return $"{r} {g} {b}";
    }

    /// <summary>"abc", "#abc", "#aabbcc" → "#AABBCC". Anything else comes back trimmed.</summary>
    public static string Normalize(string color)
    {
        var hex = (color ?? string.Empty).Trim().TrimStart('#');
        if (hex.Length == 3)
            hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
        if (hex.Length == 8)
            hex = hex.Substring(2); // #AARRGGBB: alpha dropped
        if (hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
            return "#" + hex.ToUpperInvariant();
        return (color ?? string.Empty).Trim();
    }

    private static (int R, int G, int B) Parse(string color)
    {
        var hex = Normalize(color).TrimStart('#');
        if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
            return (0, 0, 0);
        return ((v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
    }

    private static string[] Complete(string[] scale, string[] fallback)
    {
        var result = new string[fallback.Length];
        for (var i = 0; i < result.Length; i++)
            result[i] = scale != null && i < scale.Length && !string.IsNullOrWhiteSpace(scale[i])
                ? Normalize(scale[i])
                : fallback[i];
        return result;
    }
}
