using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

/// <summary>
/// One row of a colour list: its label, the setting it is stored under and the colour it holds.
/// </summary>
public class ColorRowModel(string labelKey, string settingsKey)
{
    /// <summary>Settings key of the row label.</summary>
    public string LabelKey { get; } = labelKey;

    /// <summary>Setting the colour is read from and saved to.</summary>
    public string SettingsKey { get; } = settingsKey;

    /// <summary>The colour; the row's default until a stored one is loaded.</summary>
    public ColorSettingEntry Entry { get; set; } = new();

    /// <summary>Angle of a linear gradient, in degrees.</summary>
    public int Angle => Entry.LineerGradientAngle;
}
