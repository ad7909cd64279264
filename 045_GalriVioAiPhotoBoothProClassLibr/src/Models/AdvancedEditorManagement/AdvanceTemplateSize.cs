/*
 * Defines the fixed canvas sizes for the advanced template editor. Each preset pairs an
 * AdvanceSizeType value with a display label and pixel dimensions, and GetPaperSize maps an enum
 * value back to its preset. Presets come in landscape/portrait pairs whose long side is 1920
 * pixels, so the short side is 1920 scaled by the ratio.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Enums;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public class AdvanceTemplateSize
{
    public AdvanceSizeType Type { get; set; }
    public string DisplayName { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>
    /// Landscape presets fix Width at 1920 and derive Height from the ratio, e.g. 16:10 gives 1920
    /// × 10 / 16 = 1200 and 5:4 gives 1920 × 4 / 5 = 1536; each portrait twin swaps the two
    /// numbers.
    /// </summary>
    public static readonly AdvanceTemplateSize Ratio16x9 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio16x9, DisplayName = "16:9", Width = 1920, Height = 1080 };
    public static readonly AdvanceTemplateSize Ratio9x16 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio9x16, DisplayName = "9:16", Width = 1080, Height = 1920 };
    public static readonly AdvanceTemplateSize Ratio16x10 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio16x10, DisplayName = "16:10", Width = 1920, Height = 1200 };
    public static readonly AdvanceTemplateSize Ratio10x16 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio10x16, DisplayName = "10:16", Width = 1200, Height = 1920 };
    public static readonly AdvanceTemplateSize Ratio3x2 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio3x2, DisplayName = "3:2", Width = 1920, Height = 1280 };
    public static readonly AdvanceTemplateSize Ratio2x3 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio2x3, DisplayName = "2:3", Width = 1280, Height = 1920 };
    public static readonly AdvanceTemplateSize Ratio4x3 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio4x3, DisplayName = "4:3", Width = 1920, Height = 1440 };
    public static readonly AdvanceTemplateSize Ratio3x4 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio3x4, DisplayName = "3:4", Width = 1440, Height = 1920 };
    public static readonly AdvanceTemplateSize Ratio5x4 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio5x4, DisplayName = "5:4", Width = 1920, Height = 1536 };
    public static readonly AdvanceTemplateSize Ratio4x5 = new AdvanceTemplateSize() { Type = AdvanceSizeType.Ratio4x5, DisplayName = "4:5", Width = 1536, Height = 1920 };

    /// <summary>
    /// Returns one of the static preset instances above rather than building a new object.
    /// </summary>
    public static AdvanceTemplateSize GetPaperSize(AdvanceSizeType size)
    {
        switch (size)
        {
            case AdvanceSizeType.Ratio16x9:
                return Ratio16x9;
            case AdvanceSizeType.Ratio9x16:
                return Ratio9x16;
            case AdvanceSizeType.Ratio16x10:
                return Ratio16x10;
            case AdvanceSizeType.Ratio10x16:
                return Ratio10x16;
            case AdvanceSizeType.Ratio3x2:
                return Ratio3x2;
            case AdvanceSizeType.Ratio2x3:
                return Ratio2x3;
            case AdvanceSizeType.Ratio4x3:
                return Ratio4x3;
            case AdvanceSizeType.Ratio3x4:
                return Ratio3x4;
            case AdvanceSizeType.Ratio5x4:
                return Ratio5x4;
            case AdvanceSizeType.Ratio4x5:
                return Ratio4x5;
            // Any value without a case, such as an integer cast to AdvanceSizeType that names no
            // member, falls back to the 16:9 landscape preset, so the method never returns null.
            default:
                return Ratio16x9;
        }
    }
}
