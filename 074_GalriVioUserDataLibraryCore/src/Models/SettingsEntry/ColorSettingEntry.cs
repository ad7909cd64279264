namespace GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

/// <summary>
/// A color setting: one solid color, or a gradient of two or three stops.
/// </summary>
public class ColorSettingEntry
{
    public string? Color1 { get; set; }
    public string? Color2 { get; set; }
    public string? Color3 { get; set; }

    public ColorFillType FillType { get; set; }
    public ColorGradientType GradientType { get; set; }

    // Degrees, CSS convention. Used by linear gradients only.
    public int LineerGradientAngle { get; set; }

    /// <summary>
    /// A copy with the same values, sharing nothing with this entry.
    /// </summary>
    public ColorSettingEntry Clone() => new()
    {
        Color1 = Color1,
        Color2 = Color2,
        Color3 = Color3,
        FillType = FillType,
        GradientType = GradientType,
        LineerGradientAngle = LineerGradientAngle
    };

    /// <summary>
    /// All values in one string, so two entries with the same values give the same text.
    /// </summary>
    public string Fingerprint() =>
        $"{FillType}|{GradientType}|{Color1}|{Color2}|{Color3}|{LineerGradientAngle}";
}
