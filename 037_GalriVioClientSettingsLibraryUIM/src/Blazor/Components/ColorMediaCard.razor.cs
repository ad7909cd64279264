using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System.ComponentModel;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// CSS string from a color setting entry. <paramref name="angle"/> overrides the
/// entry's own LineerGradientAngle. Null-safe: a missing entry serves the
/// defaultColor swatch directly.
/// </summary>
public static class ColorSettingExtensions
{
    /// <summary>
    /// Full CSS background for the color entry (solid or gradient).
    /// </summary>
    /// <param name="entry">Parsed <c>ColorSettingEntry</c>; <c>null</c> uses fallback swatch only.</param>
    /// <param name="angle">Optional gradient angle override; otherwise entry angle.</param>
    /// <param name="defaultColor">Hex fallback when the entry or a stop color is null.</param>
    public static string ToCssBackground(
        this ColorSettingEntry entry,
        int? angle = null,
        string defaultColor = "#7F56D9")
    {
        if (entry == null)
        {
            return defaultColor;
        }

        // A solid fill ignores Color2 and any angle.
        if (entry.FillType == ColorFillType.Solid)
        {
            return entry.Color1 ?? defaultColor;
        }

        var c1 = entry.Color1 ?? defaultColor;
        var c2 = entry.Color2 ?? defaultColor;
        // An explicit angle, including 0, wins over the entry's own angle.
        var deg = angle ?? entry.LineerGradientAngle;

        // Any gradient type other than Linear renders as radial, which ignores the angle.
        return entry.GradientType != ColorGradientType.Linear
            ? $"radial-gradient(circle, {c1}, {c2})"
            : $"linear-gradient({deg}deg, {c1}, {c2})";
    }

    /// <summary>
    /// Short label for Editor Settings row: hex for solid, Linear/Radial for gradients; fallback when entry is null.
    /// </summary>
    /// <param name="entry">Parsed <c>ColorSettingEntry</c>; <c>null</c> uses fallback hex.</param>
    /// <param name="defaultColor">Returned when <paramref name="entry"/> is null or Color1 null.</param>
    public static string ToValueLabel(
        this ColorSettingEntry entry,
        string defaultColor = "#7F56D9")
    {
        if (entry == null)
        {
            return defaultColor;
        }

        if (entry.FillType == ColorFillType.Solid)
        {
            return entry.Color1 ?? defaultColor;
        }

        // Color1 is not consulted for gradients, so only the gradient kind is shown.
        return entry.GradientType != ColorGradientType.Linear ? "Radial" : "Linear";
    }
}
