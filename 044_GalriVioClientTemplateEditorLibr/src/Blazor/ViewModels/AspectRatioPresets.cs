/*
 * Maps named aspect ratios to width/height pairs and back. GetRatio falls back to 3:2 for an
 * unknown name, and DetectRatio returns an empty string when no preset matches.
 */
namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public static class AspectRatioPresets
{
    public static readonly (string Name, double W, double H)[] All =
    [
        ("3:2", 3, 2), ("2:3", 2, 3),
        ("4:3", 4, 3), ("3:4", 3, 4),
        ("16:9", 16, 9), ("9:16", 9, 16),
        ("1:1", 1, 1), ("5:4", 5, 4),
        ("4:5", 4, 5), ("21:9", 21, 9)
    ];
    public static (double W, double H) GetRatio(string name)
    {
        var found = All.FirstOrDefault(a => a.Name == name);
        return found.Name != null ? (found.W, found.H) : (3.0, 2.0);
    }
    public static string DetectRatio(double w, double h)
    {
        if (w <= 0 || h <= 0) return "";
        double ratio = w / h;
        foreach (var (name, rw, rh) in All)
            if (Math.Abs(ratio - rw / rh) < 0.05) return name;
        return "";
    }
}
