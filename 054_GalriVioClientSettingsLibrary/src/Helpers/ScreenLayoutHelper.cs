/*
 * Turns a 0 to 8 grid slot into an inline absolute-position CSS string and into a display label.
 * The slot splits as row = index / 3 and column = index % 3, and negative input hides the element.
 */
namespace GalriVio.Client.SettingsLibrary.Helpers;

public static class ScreenLayoutHelper
{
    /// <summary>
    /// 0..8 grid konumu (Top Left/Top/Top Right | Left/Center/Right | Bottom Left/Bottom/Bottom Right) için inline pozisyon.
    /// </summary>
    public static string GetElementPositionStyle(int index, string padH = "2.5%", string padV = "3.5%", bool collapseHorizontal = false)
    {
        if (index < 0) return "display: none;";

        int row = index / 3;
        int col = index % 3;
        if (collapseHorizontal) col = 1;

        string v = row switch { 0 => $"top: {padV};", 2 => $"bottom: {padV};", _ => "top: 50%;" };
        string h = col switch { 0 => $"left: {padH};", 2 => $"right: {padH};", _ => "left: 50%;" };
        string t = "";
        List<string> transforms = [];
        // The middle row or column is anchored at 50% and shifted back by half its size so the
        // element centres; e.g. index 5 gives "position: absolute; top: 50%; right: 2.5%;
        // transform: translateY(-50%);".
        if (row == 1) transforms.Add("translateY(-50%)");
        if (col == 1) transforms.Add("translateX(-50%)");
        if (transforms.Count > 0) t = $" transform: {string.Join(" ", transforms)};";

        return $"position: absolute; {v} {h}{t}";
    }

    public static string GetPositionLabel(int index) => index switch
    {
        0 => "Top Left",
        1 => "Top",
        2 => "Top Right",
        3 => "Left",
        4 => "Center",
        5 => "Right",
        6 => "Bottom Left",
        7 => "Bottom",
        8 => "Bottom Right",
        _ => "Off"
    };
}
