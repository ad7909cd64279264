/*
 * Print and screen size presets with display labels, grouped as standard, strip, square, HD, Ultra
 * Res and Ultra HD, followed by Custom and later additions.
 */
using System.ComponentModel;

namespace GalriVio.TemplateManagementLibrary.Core.Models;

public enum TemplateSizeType
{
    [Description("6×4 Standard")]
    Size6x4,
    [Description("4×6 Standard")]
    Size4x6,
    [Description("8×6 Standard")]
    Size8x6,
    [Description("6×8 Standard")]
    Size6x8,
    [Description("5×7 Standard")]
    Size5x7,
    [Description("7×5 Standard")]
    Size7x5,
    [Description("6×2 Strip")]
    Size6x2,
    [Description("2×6 Strip")]
    Size2x6,
    [Description("1×1 Square")]
    Size1x1,
    [Description("9:16 Full HD")]
    Size9x16FullHD,
    [Description("16:9 Full HD")]
    Size16x9FullHD,
    [Description("9:16 HD")]
    Size9x16HD,
    [Description("16:9 HD")]
    Size16x9HD,
    
    /// <summary>
    /// The Ultra Res group mirrors the standard and square sizes but has no strip sizes.
    /// </summary>
    [Description("6×4 Ultra Res")]
    Size6x4UltraRes,
    [Description("4×6 Ultra Res")]
    Size4x6UltraRes,
    [Description("8×6 Ultra Res")]
    Size8x6UltraRes,
    [Description("6×8 Ultra Res")]
    Size6x8UltraRes,
    [Description("5×7 Ultra Res")]
    Size5x7UltraRes,
    [Description("7×5 Ultra Res")]
    Size7x5UltraRes,
    [Description("1×1 Ultra Res")]
    Size1x1UltraRes,
    [Description("9:16 Ultra HD (4K)")]
    Size9x16UltraHD,
    [Description("16:9 Ultra HD (4K)")]
    Size16x9UltraHD,
    
    /// <summary>
    /// Custom is value 22; Size4x7, LandscapeWide and PortraitWide follow as 23 to 25, and the last
    /// two have no Description.
    /// </summary>
    [Description("Custom")]
    Custom,
    
    [Description("4x7 PixCut")]
    Size4x7,
    LandscapeWide,
    PortraitWide,
}
