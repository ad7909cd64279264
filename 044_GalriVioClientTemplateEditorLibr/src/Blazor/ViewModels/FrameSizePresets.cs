/*
 * Holds a fixed table of named frame sizes in pixels. Most sizes appear in both orientations, with
 * width and height swapped.
 */
namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public static class FrameSizePresets
{
    /// <summary>
    /// For names from 2×6 to 4×7, each side is its figure times 300, so 6×4 gives 1800×1200. The
    /// UltraRes entries double both sides, so 6×4 UltraRes is 3600×2400.
    /// </summary>
    public static readonly (string Name, int Width, int Height)[] All =
    [
        ("2×6", 600, 1800),
        ("6×2", 1800, 600),
        ("6×4", 1800, 1200),
        ("4×6", 1200, 1800),
        ("8×6", 2400, 1800),
        ("6×8", 1800, 2400),
        ("5×7", 1500, 2100),
        ("7×5", 2100, 1500),
        ("4×7", 1200, 2100),
        ("A4", 2480, 3508),
        ("A5", 1748, 2480),
        ("A5 Landscape", 2480, 1748),
        ("A6", 1240, 1748),
        ("A6 Landscape", 1748, 1240),
        ("1×1", 1080, 1080),
        ("9×16 FullHD", 1080, 1920),
        ("16×9 FullHD", 1920, 1080),
        ("9×16 HD", 720, 1280),
        ("16×9 HD", 1280, 720),
        ("2×6 UltraRes", 1200, 3600),
        ("6×2 UltraRes", 3600, 1200),
        ("6×4 UltraRes", 3600, 2400),
        ("4×6 UltraRes", 2400, 3600),
        ("8×6 UltraRes", 4800, 3600),
        ("6×8 UltraRes", 3600, 4800),
        ("5×7 UltraRes", 3000, 4200),
        ("7×5 UltraRes", 4200, 3000),
        ("1×1 UltraRes", 2160, 2160),
        ("9×16 UltraHD", 2160, 3840),
        ("16×9 UltraHD", 3840, 2160),
    ];
}
