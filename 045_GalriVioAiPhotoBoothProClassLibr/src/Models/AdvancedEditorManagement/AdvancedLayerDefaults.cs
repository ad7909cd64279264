/*
 * Supplies the starting position and size of an editor layer for each canvas aspect ratio. A
 * static dictionary maps each (layer type, ratio) pair to a Rect of X, Y, Width and Height.
 * GetLayout looks the pair up and, when it is absent, falls back to one fixed Rect per layer type.
 * AdvancedLayerFactory reads these values when it builds a layer and copies them into the layer's
 * scale and safe-design bounds, so editing a Rect here changes where new layers of that type and
 * ratio start.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Enums;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using System.Collections.Generic;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public static class AdvancedLayerDefaults
{
    /// <summary>
    /// Keys are value tuples, so each layer type and ratio pair may appear once; a repeated key
    /// makes the collection initializer's Add throw while the static field initializes, which
    /// breaks the whole class. SessionButton, GalleryButton and Text list all ten ratios,
    /// LiveCameraPreview has no Ratio2x3 entry, and Image and Shape have no entries at all, so
    /// those cases come from the fallback in GetLayout. The five GalleryButton portrait ratios, 2:3
    /// through 4:5, share the same Rect (650, 200, 320, 380).
    /// </summary>
    private static readonly Dictionary<(AdvancedLayerType, AdvanceSizeType), Rect> _layoutMap = new()
    {
        // SessionButton — { 16:9, 5:4, 3:2, 2:3, 9:16, 10:16, 3:4, 4:5, 16:10, 4:3}
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio16x9), new Rect(597, 600, 725, 215) },
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio5x4), new Rect(660, 1250, 600, 178) },
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio3x2), new Rect(520, 876, 1010, 300) },
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio2x3), new Rect(520, 876, 1212, 360) },
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio9x16), new Rect(40,1200, 1000, 280)},
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio10x16), new Rect(50,1200, 1100, 280)},
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio3x4), new Rect(120, 1200, 1200, 280)},
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio4x5), new Rect(168, 1200, 1200, 280)},
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio16x10), new Rect(597, 700, 725 , 215) },
        { (AdvancedLayerType.SessionButton, AdvanceSizeType.Ratio4x3), new Rect(597, 900, 725, 215) },

        // GalleryButton — { 16:9,5:4,3:2, 2:3,9:16,10:16,3:4,4:5,16:10,4:3 }
        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio16x9), new Rect(1500, 650, 350, 415) },

        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio5x4), new Rect(1550, 1090, 300, 360) },
        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio3x2), new Rect(1520, 820, 390, 465) },

        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio2x3), new Rect(650, 200, 320, 380) },
        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio9x16), new Rect(650, 200, 320, 380) },
        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio10x16), new Rect(650, 200, 320, 380) },
        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio3x4), new Rect(650, 200, 320, 380) },
        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio4x5), new Rect(650, 200, 320, 380) },

        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio16x10), new Rect(1500, 750, 350, 415) },
        { (AdvancedLayerType.GalleryButton, AdvanceSizeType.Ratio4x3), new Rect(1500, 950, 350, 415) },

        // LiveCameraPreview — { 16:9,5:4,3:2,9:16,10:16,3:4,4:5,16:10,4:3 }
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio16x9), new Rect(660, 200, 600, 400) },
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio5x4), new Rect(460, 300, 1000, 800) },
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio3x2), new Rect(500, 220, 900, 600) },
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio9x16), new Rect(140, 400, 600, 533) },
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio10x16), new Rect(200, 400, 800, 533) },
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio3x4), new Rect(320, 400, 800, 533) },
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio4x5), new Rect(368, 400, 800, 533) },
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio16x10), new Rect(660, 250, 600, 400) },
        { (AdvancedLayerType.LiveCameraPreview, AdvanceSizeType.Ratio4x3), new Rect(660, 350, 600, 400) },

        // Text — { 16:9,5:4,3:2, 2:3,9:16,10:16,3:4,4:5,16:10,4:3 }
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio16x9), new Rect(410, 280, 1100, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio5x4), new Rect(510, 830, 900, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio3x2), new Rect(460, 340, 1000, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio9x16), new Rect(90, 680, 900, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio2x3), new Rect(160, 560, 900, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio10x16), new Rect(100, 600, 1000, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio3x4), new Rect(220, 600, 1000, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio4x5), new Rect(268, 600, 1000, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio16x10), new Rect(410, 380, 1100, 220) },
        { (AdvancedLayerType.Text, AdvanceSizeType.Ratio4x3), new Rect(410, 580, 1100, 220) },
    };

    /// <summary>
    /// Returns the tabulated Rect for the pair when one exists, otherwise a per-type fallback;
    /// because Rect is a struct and the switch has a default arm, every input pair yields a value
    /// and none throws.
    /// </summary>
    public static Rect GetLayout(AdvancedLayerType layerType, AdvanceSizeType ratioType)
    {
        // For example, (LiveCameraPreview, Ratio2x3) is not in the table, so the switch below
        // yields Rect(100, 200, 600, 400); Image and Shape have no switch arm of their own, so
        // they always get Rect(100, 100, 200, 200) whatever the ratio.
        if (_layoutMap.TryGetValue((layerType, ratioType), out var rect))
            return rect;

        // Fallbacks
        return layerType switch
        {
            AdvancedLayerType.SessionButton => new Rect(100, 800, 725, 215),
            AdvancedLayerType.GalleryButton => new Rect(800, 100, 270, 320),
            AdvancedLayerType.LiveCameraPreview => new Rect(100, 200, 600, 400),
            _ => new Rect(100, 100, 200, 200),
        };
    }

}
