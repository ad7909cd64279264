/*
 * Data shape for one layer on a template: geometry, appearance, text, media references, shadow,
 * chroma key and per-type extras. Properties are independent and start from initializers, so a new
 * instance is a visible, unlocked, fully opaque Capture layer at 0,0 with zero size. Which fields
 * matter depends on LayerType.
 */
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using System;

namespace GalriVio.TemplateManagementLibrary.Core.Models
{
    public class TemplateLayerDto
    {
        /// <summary>
        /// Each new instance gets a fresh 32-hex-digit id without hyphens ("N" format); assigning
        /// Id afterwards replaces it.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "";
        /// <summary>
        /// Katman turu — artik metin anahtar. Referans <see cref="TemplateLayerTypes"/> +
        /// ozellik paketlerindeki <c>&lt;Ozellik&gt;LayerType.Key</c> sabitlerinde
        /// (orn. "Capture", "Image", "Video", "Text").
        /// Varsayilan <c>"Capture"</c>.
        /// </summary>
        public string LayerType { get; set; } = TemplateLayerTypes.Capture;
        /// <summary>
        /// TemplateLayerTypes.TryAiContentToLegacy accepts only the exact keys "Effect", "FaceSwap"
        /// and "Capture", and returns false for any other string.
        /// </summary>
        public string SelectedAiContentType { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
        /// <summary>
        /// 1.0 means fully opaque; the value is not clamped here.
        /// </summary>
        public double Opacity { get; set; } = 1.0;

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }

        public GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry FillColor { get; set; }
        
        public ShapeType ShapeType { get; set; }
        // "" → no border stroke.
        public string BorderColor { get; set; } = "";
        public double CornerRadius { get; set; }
        public double BorderWidth { get; set; }

        public string TextContent { get; set; } = "";
        public double FontSize { get; set; }
        // "" -> UI/renderer varsayilanina kalir
        public string FontFamily { get; set; } = "";

        public FontWeightType FontStyle { get; set; } = FontWeightType.Regular;

        public bool Italic { get; set; }

        // Text color; "#000000" by default.
        public string TextColor { get; set; } = "#000000";

        public TextAlignType TextAlign { get; set; }
        public double LineHeight { get; set; }
        public MediaDisplayMode ObjectFit { get; set; }

        public string ImageCloudId { get; set; }
        public string VideoCloudId { get; set; }

        public double ShadowX { get; set; }
        public double ShadowY { get; set; }
        public double ShadowBlur { get; set; }
        // "" → no shadow.
        public string ShadowColor { get; set; } = "";

        /// <summary>
        /// Defaults to the string "none", not to empty like the other text defaults in this class.
        /// </summary>
        public string Filter { get; set; } = "none";

        public string AspectRatio { get; set; } = "";
        /// <summary>
        /// Chroma-key defaults are a hex color string and an int threshold of 190, with no range
        /// check here.
        /// </summary>
        public string ChromeKeyColor { get; set; } = "#00FF00";
        public int ChromeKeyThreshold { get; set; } = 190;

        public string GroupId { get; set; }
        public string GroupName { get; set; }


        // Pose index: 0 = Standby, 1 = Pose, 2 = Nudge (WordPortrait only)
        public int PoseIndex { get; set; }

        // Image alignment (WordPortrait only)
        public AlignmentType ImageAlignment { get; set; }

        // LeadAnswer
        public LeadAnswerType SelectedLeadAnswerNumber { get; set; }

        // Katman turune ozel ayarlar JSON olarak burada tutulur.
        public string LayerSettingsJson { get; set; }

        public bool ClearBackground { get; set; }

        /// <summary>
        /// Every default above comes from property initializers, which run before this empty body.
        /// </summary>
        public TemplateLayerDto() { }
    }
}
