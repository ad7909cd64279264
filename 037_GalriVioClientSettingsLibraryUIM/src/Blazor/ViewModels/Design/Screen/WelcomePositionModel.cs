namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;

public class WelcomePositionModel
{
    /// <summary>Active position index. -1 = Off, 0-8 = 3×3 grid position.</summary>
    public int ActiveIndex { get; set; }

    /// <summary>Human-readable label, "Off" when no grid position is active.</summary>
    public string Label => ActiveIndex switch
    {
        0 => "Top Left",     1 => "Top",    2 => "Top Right",
        3 => "Left",         4 => "Center", 5 => "Right",
        6 => "Bottom Left",  7 => "Bottom", 8 => "Bottom Right",
        _ => "Off"
    };

    /// <summary>
    /// The default -1 shows "Off", and any index outside 0-8 also reads "Off". Indexes go row by
    /// row, index = row*3 + column, so 7 is row 2, column 1, "Bottom".
    /// </summary>
    public WelcomePositionModel(int defaultIndex = -1) => ActiveIndex = defaultIndex;
}
