/*
 * Holds the mutable state of one layer in the template editor: geometry, fill, text, image and
 * video, border, shape, shadow, grouping, pose and AI-related settings. Its defaults make a fresh
 * instance a visible, unlocked 200×200 layer at the origin with a new id. TemplateLayerMapper
 * fills it from stored layers. Clone gives a copy whose fill can be edited without touching the
 * original.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels
{
    public class TemplateLayer
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens. Each new instance gets its own id
        /// until the mapper or Clone overwrites it.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "";
        public string Type { get; set; } = "";
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; } = false;
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; } = 200;
        public double Height { get; set; } = 200;
        public double Rotation { get; set; }
        /// <summary>
        /// ColorSettingEntry is a reference type, which is why Clone copies it through Fill.Clone
        /// instead of sharing it.
        /// </summary>
        public ColorSettingEntry Fill { get; set; } = new ColorSettingEntry();
        public double Opacity { get; set; } = 1;
        public double BorderRadius { get; set; }

        // Text properties
        public string TextContent { get; set; } = "";
        public double FontSize { get; set; } = 24;
        public string FontFamily { get; set; } = "";
        /// <summary>
        /// Holds a weight word, optionally followed by " italic", in the form the mapper builds,
        /// for example "bold italic".
        /// </summary>
        public string FontStyle { get; set; } = "";
        public string TextColor { get; set; } = "#000000";
        public string TextAlign { get; set; } = "left";

        // Image/Video
        public string ImageData { get; set; }
        public string ImageCloudId { get; set; }
        /// <summary>
        /// Holds a lowercase enum name when it is filled by the mapper.
        /// </summary>
        public string ObjectFit { get; set; } = "contain";
        public string VideoData { get; set; }
        public int VideoLocalId { get; set; }
        public string VideoCloudId { get; set; }

        // Border
        public double BorderWidth { get; set; }
        public string BorderColor { get; set; } = "";

        // Shape
        public string AspectRatio { get; set; } = "";
        /// <summary>
        /// The default "rect" is the same string the mapper produces for a Rectangle shape.
        /// </summary>
        public string ShapeType { get; set; } = "rect";

        // Shadow
        public double ShadowX { get; set; }
        public double ShadowY { get; set; }
        public double ShadowBlur { get; set; }
        public string ShadowColor { get; set; } = "";

        // Filter
        public string Filter { get; set; } = "none";
        /// <summary>
        /// A value of 0 is the default here.
        /// </summary>
        public double LineHeight { get; set; } = 0;

        // Group / Pose
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string SourceLayerId { get; set; }
        public int PoseIndex { get; set; }

        // AI settings
        public string SelectedAiContentType { get; set; } = "Capture";
        /// <summary>
        /// When the value comes from the mapper it is never Custom, because Custom is turned into
        /// Center there.
        /// </summary>
        public AlignmentType ImageAlignment { get; set; } = AlignmentType.Center;
        public string ChromeKeyColor { get; set; } = "#00FF00";
        /// <summary>
        /// The default threshold is 100, used together with the green key colour above.
        /// </summary>
        public int ChromeKeyThreshold { get; set; } = 100;
        public bool ClearBackground { get; set; }

        /// <summary>
        /// Holds the stored answer number as text. A layer built with new() has an empty string
        /// here.
        /// </summary>
        public string SelectedLeadAnswerNumber { get; set; } = "";

        /// <summary>
        /// The settings JSON is carried through unparsed from the stored layer.
        /// </summary>
        public string LayerSettingsJsonRaw { get; set; }

        /// <summary>
        /// Copies every property, Id included, so the copy keeps the same identity. Fill is copied
        /// through its own Clone, and a null Fill stays null. All other members are strings or
        /// value types, so plain assignment keeps the two objects independent.
        /// </summary>
        public TemplateLayer Clone() => new TemplateLayer
        {
            Id = Id, Name = Name, Type = Type, IsVisible = IsVisible, IsLocked = IsLocked,
            X = X, Y = Y, Width = Width, Height = Height, Rotation = Rotation,
            Fill = Fill?.Clone(), Opacity = Opacity, BorderRadius = BorderRadius,
            TextContent = TextContent, FontSize = FontSize, FontFamily = FontFamily,
            FontStyle = FontStyle, TextColor = TextColor, TextAlign = TextAlign,
            ImageData = ImageData, ImageCloudId = ImageCloudId, ObjectFit = ObjectFit,
            VideoData = VideoData, VideoLocalId = VideoLocalId, VideoCloudId = VideoCloudId,
            BorderWidth = BorderWidth, BorderColor = BorderColor, LineHeight = LineHeight,
            GroupId = GroupId, GroupName = GroupName, SourceLayerId = SourceLayerId,
            PoseIndex = PoseIndex, AspectRatio = AspectRatio, ShapeType = ShapeType,
            ShadowX = ShadowX, ShadowY = ShadowY, ShadowBlur = ShadowBlur,
            ShadowColor = ShadowColor, Filter = Filter,
            SelectedAiContentType = SelectedAiContentType, ImageAlignment = ImageAlignment,
            ChromeKeyColor = ChromeKeyColor, ChromeKeyThreshold = ChromeKeyThreshold,
            ClearBackground = ClearBackground,
            SelectedLeadAnswerNumber = SelectedLeadAnswerNumber,
            LayerSettingsJsonRaw = LayerSettingsJsonRaw
        };
    }
}
