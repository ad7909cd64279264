/*
 * Describes the JSON form of a template: a root object with name, format, category, canvas size,
 * background colour, metadata and an ordered list of layers. Each layer carries position, size,
 * rotation and opacity, plus the text, image, video, border, shadow and grouping fields any kind
 * of element may need. Nearly all properties map to explicit camelCase keys through
 * System.Text.Json attributes. Most have initial values, so a newly built object is usable and a
 * JSON document that omits such a field yields that value.
 */
using System.Text.Json.Serialization;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Models
{
    /// <summary>
    /// The initial values describe a blank print template: a 4×6 format, a white solid background,
    /// an empty layer list and metadata stamped with the creation time.
    /// </summary>
    public class AkTemplate
    {
        [JsonPropertyName("version")]
        public string Version { get; set; } = "1.0";

        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [JsonPropertyName("format")]
        public string Format { get; set; } = "4×6";

        [JsonPropertyName("category")]
        public string Category { get; set; } = "Print";

        [JsonPropertyName("canvas")]
        public AkTemplateCanvas Canvas { get; set; } = new();

        [JsonPropertyName("backgroundColor")]
        public ColorSettingEntry BackgroundColor { get; set; } = new ColorSettingEntry { Color1 = "#FFFFFF", Color2 = "#FFFFFF", FillType = ColorFillType.Solid, GradientType = ColorGradientType.Linear };

        [JsonPropertyName("layers")]
        public List<AkTemplateLayer> Layers { get; set; } = new();

        [JsonPropertyName("metadata")]
        public AkTemplateMetadata Metadata { get; set; } = new();
    }

    /// <summary>
    /// The default 1200 × 1800 canvas has the same 2:3 ratio as the default 4×6 format.
    /// </summary>
    public class AkTemplateCanvas
    {
        [JsonPropertyName("width")]
        public int Width { get; set; } = 1200;

        [JsonPropertyName("height")]
        public int Height { get; set; } = 1800;
    }

    public class AkTemplateMetadata
    {
        [JsonPropertyName("author")]
        public string Author { get; set; } = "";

        /// <summary>
        /// Both timestamps start at construction time in UTC. Deserialization replaces them only
        /// when the JSON carries them, so a document without them gets the time it was loaded.
        /// </summary>
        [JsonPropertyName("createdAt")]
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        [JsonPropertyName("modifiedAt")]
        public DateTime ModifiedAt { get; set; } = DateTime.UtcNow;

        [JsonPropertyName("description")]
        public string Description { get; set; } = "";
    }

    public class AkTemplateLayer
    {
        /// <summary>
        /// Each new layer gets a 32-digit hexadecimal GUID without hyphens. A layer read from JSON
        /// keeps its stored id, but one with no id gets a fresh value on every load.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [JsonPropertyName("type")]
        public string Type { get; set; } = "";

        [JsonPropertyName("isVisible")]
        public bool IsVisible { get; set; } = true;

        [JsonPropertyName("isLocked")]
        public bool IsLocked { get; set; }

        [JsonPropertyName("x")]
        public double X { get; set; }

        [JsonPropertyName("y")]
        public double Y { get; set; }

        [JsonPropertyName("width")]
        public double Width { get; set; } = 200;

        [JsonPropertyName("height")]
        public double Height { get; set; } = 200;

        [JsonPropertyName("rotation")]
        public double Rotation { get; set; }

        [JsonPropertyName("opacity")]
        public double Opacity { get; set; } = 1;

        /// <summary>
        /// Fill has no initializer, so it is null on a new layer and on any layer whose JSON lacks
        /// fill.
        /// </summary>
        [JsonPropertyName("fill")]
        public ColorSettingEntry Fill { get; set; }

        [JsonPropertyName("borderRadius")]
        public double BorderRadius { get; set; }

        [JsonPropertyName("imageData")]
        public string? ImageData { get; set; }

        /// <summary>
        /// Without a JsonPropertyName, these two take their JSON names from the property names, or
        /// from the serializer's naming policy if one is configured.
        /// </summary>
        public string? VideoData { get; set; }

        public int VideoLocalId { get; set; }

        /// <summary>
        /// The C# name differs from the JSON key: this is stored as text, and TextColor below as
        /// color.
        /// </summary>
        [JsonPropertyName("text")]
        public string TextContent { get; set; } = "";

        [JsonPropertyName("fontSize")]
        public double FontSize { get; set; } = 24;

        [JsonPropertyName("fontFamily")]
        public string FontFamily { get; set; } = "";

        [JsonPropertyName("fontStyle")]
        public string FontStyle { get; set; } = "";

        [JsonPropertyName("color")]
        public string TextColor { get; set; } = "#000000";

        [JsonPropertyName("textAlign")]
        public string TextAlign { get; set; } = "left";

        [JsonPropertyName("objectFit")]
        public string ObjectFit { get; set; } = "contain";

        [JsonPropertyName("borderColor")]
        public string BorderColor { get; set; } = "";

        [JsonPropertyName("borderWidth")]
        public double BorderWidth { get; set; }

        [JsonPropertyName("aspectRatio")]
        public string AspectRatio { get; set; } = "";

        [JsonPropertyName("shapeType")]
        public string ShapeType { get; set; } = "rect";

        [JsonPropertyName("lineHeight")]
        public double LineHeight { get; set; }

        [JsonPropertyName("shadowColor")]
        public string ShadowColor { get; set; } = "";

        [JsonPropertyName("shadowX")]
        public double ShadowX { get; set; }

        [JsonPropertyName("shadowY")]
        public double ShadowY { get; set; }

        [JsonPropertyName("shadowBlur")]
        public double ShadowBlur { get; set; }

        [JsonPropertyName("filter")]
        public string Filter { get; set; } = "none";

        [JsonPropertyName("groupId")]
        public string? GroupId { get; set; }

        [JsonPropertyName("groupName")]
        public string? GroupName { get; set; }

        [JsonPropertyName("selectedAiContentType")]
        public string SelectedAiContentType { get; set; } = "";

        [JsonPropertyName("imageAlignment")]
        public string ImageAlignment { get; set; } = "Center";

        [JsonPropertyName("poseIndex")]
        public int PoseIndex { get; set; }

        [JsonPropertyName("imageLocalId")]
        public int ImageLocalId { get; set; }

        [JsonPropertyName("selectedLeadAnswerNumber")]
        public string SelectedLeadAnswerNumber { get; set; } = "";
    }
}
