/*
 * Holds one editable layer of a template on the client and converts it to and from the shared
 * TemplateLayerDto. ToDto replaces null strings with empty text (or "none" for Filter) and folds
 * SourceLayerId into LayerSettingsJson through LayerLinkSettings. FromDto reverses this by reading
 * SourceLayerId back out of the same JSON. FromDto accepts only layer types that
 * TemplateLayerCatalog knows and stores the catalog's canonical keys, so callers screen DTOs with
 * IsRecognizedLayer first. ImageLocalId and VideoLocalId take part in neither conversion and stay
 * on the client object.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System.Text.Json.Serialization;

namespace GalriVio.Client.TemplateManagementLibrary.Models.Blazor
{
    public class BlazorTemplateLayer
    {
        /// <summary>
        /// Each new layer gets a fresh GUID in the "N" format, which is 32 hex digits with no
        /// hyphens. FromDto overwrites it with the stored Id.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "";
        /// <summary>
        /// LayerType must be a key that TemplateLayerCatalog recognizes, or FromDto throws when the
        /// stored layer is read back. Both LayerType and SelectedAiContentType are normalised to
        /// canonical keys on the way in.
        /// </summary>
        [JsonConverter(typeof(LayerTypeKeyJsonConverter))]
        public string LayerType { get; set; } = "Capture";
        public ShapeType ShapeType { get; set; } = ShapeType.Rectangle;
        [JsonConverter(typeof(AiContentKeyJsonConverter))]
        public string SelectedAiContentType { get; set; } = "Capture";
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; } = false;
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public ColorSettingEntry FillColor { get; set; }
        public double Opacity { get; set; } = 1.0;
        public double CornerRadius { get; set; }
        public double BorderWidth { get; set; }
        public string BorderColor { get; set; } = "";
        public string TextContent { get; set; } = "";
        public double FontSize { get; set; }
        public string FontFamily { get; set; } = "";
        public FontWeightType FontStyle { get; set; } = FontWeightType.Normal;
        public bool Italic { get; set; } = false;
        public string TextColor { get; set; } = "#000000";
        public TextAlignType TextAlign { get; set; } = TextAlignType.Left;
        public double LineHeight { get; set; }
        public MediaDisplayMode ObjectFit { get; set; }
        public int ImageLocalId { get; set; }
        public string? ImageCloudId { get; set; } = null;
        public int VideoLocalId { get; set; }
        public string? VideoCloudId { get; set; } = null;
        public double ShadowX { get; set; }
        public double ShadowY { get; set; }
        public double ShadowBlur { get; set; }
        public string ShadowColor { get; set; } = "";
        public string Filter { get; set; } = "none";
        public string? GroupId { get; set; } = null;
        public string? GroupName { get; set; } = null;

        /// <summary>
        /// SourceLayerId has no field of its own in the DTO. ToDto writes it into LayerSettingsJson
        /// and FromDto reads it back out. Both properties are left out of the JSON when null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? SourceLayerId { get; set; } = null;

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? LayerSettingsJson { get; set; }

        /// <summary>
        /// PoseIndex counts poses from one. CaptureIndex turns it into a zero-based index clamped
        /// at zero, so PoseIndex 3 gives 2 while 0 and 1 both give 0. CaptureIndex is excluded from
        /// JSON because it is derived.
        /// </summary>
        public int PoseIndex { get; set; }
        [JsonIgnore]
        public int CaptureIndex => Math.Max(0, PoseIndex - 1);

        public AlignmentType ImageAlignment { get; set; } = AlignmentType.TopLeft;

        public bool ClearBackground { get; set; }
        public string AspectRatio { get; set; } = "";

        public LeadAnswerType SelectedLeadAnswerNumber { get; set; } = LeadAnswerType.NoQuestion;

        // Hologram / Chroma Key
        public string ChromeKeyColor { get; set; } = "#00FF00";
        public int ChromeKeyThreshold { get; set; } = 100;

        /// <summary>
        /// Builds the DTO field by field. Most string fields fall back to "" when null, and Filter
        /// falls back to "none". ChromeKeyColor, the cloud ids and the group fields are copied as
        /// they are. SourceLayerId is merged into LayerSettingsJson by
        /// LayerLinkSettings.WriteSourceLayerId rather than copied on its own.
        /// </summary>
        public TemplateLayerDto ToDto() => new TemplateLayerDto
        {
            Id = Id,
            Name = Name ?? "",
            LayerType = LayerType,
            ShapeType = ShapeType,
            SelectedAiContentType = SelectedAiContentType,
            IsVisible = IsVisible,
            IsLocked = IsLocked,
            X = X,
            Y = Y,
            Width = Width,
            Height = Height,
            Rotation = Rotation,
            FillColor = FillColor,
            Opacity = Opacity,
            CornerRadius = CornerRadius,
            BorderWidth = BorderWidth,
            BorderColor = BorderColor ?? "",
            TextContent = TextContent ?? "",
            FontSize = FontSize,
            FontFamily = FontFamily ?? "",
            FontStyle = FontStyle,
            Italic = Italic,
            TextColor = TextColor ?? "",
            TextAlign = TextAlign,
            LineHeight = LineHeight,
            ObjectFit = ObjectFit,
            ImageCloudId = ImageCloudId,
            VideoCloudId = VideoCloudId,
            ShadowX = ShadowX,
            ShadowY = ShadowY,
            ShadowBlur = ShadowBlur,
            ShadowColor = ShadowColor ?? "",
            Filter = Filter ?? "none",
            GroupId = GroupId,
            GroupName = GroupName,
            PoseIndex = PoseIndex,
            AspectRatio = AspectRatio ?? "",
            SelectedLeadAnswerNumber = SelectedLeadAnswerNumber,
            ChromeKeyColor = ChromeKeyColor,
            ChromeKeyThreshold = ChromeKeyThreshold,
            ImageAlignment = ImageAlignment,
            ClearBackground = ClearBackground,
            LayerSettingsJson = LayerLinkSettings.WriteSourceLayerId(LayerSettingsJson, SourceLayerId)
        };

        /// <summary>
        /// Returns false for a null DTO or for a layer type unknown to TemplateLayerCatalog.
        /// TemplateLocalEntity uses it to split pulled layers into editable ones and raw ones kept
        /// aside, so FromDto's exception is not reached.
        /// </summary>
        public static bool IsRecognizedLayer(TemplateLayerDto dto)
            => dto != null && TemplateLayerCatalog.IsKnown(dto.LayerType);

        public static BlazorTemplateLayer FromDto(TemplateLayerDto dto)
        {
            // Null input and unknown layer types are rejected with exceptions instead of producing
            // a half-filled layer.
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            if (!TemplateLayerCatalog.IsKnown(dto.LayerType))
                throw new ArgumentException("Unrecognized layer type key '" + dto.LayerType + "'", nameof(dto));

            // LayerType and SelectedAiContentType are mapped to the catalog's canonical keys, so a
            // key stored in another accepted form comes back canonical on the next ToDto.
            // LayerSettingsJson is kept whole, and SourceLayerId is also parsed out of it so that
            // ToDto can write the same link back.
            return new BlazorTemplateLayer
            {
                Id = dto.Id,
                Name = dto.Name ?? "",
                LayerType = TemplateLayerCatalog.Canonical(dto.LayerType),
                ShapeType = dto.ShapeType,
                SelectedAiContentType = TemplateLayerCatalog.CanonicalAiContent(dto.SelectedAiContentType),
                IsVisible = dto.IsVisible,
                IsLocked = dto.IsLocked,
                X = dto.X,
                Y = dto.Y,
                Width = dto.Width,
                Height = dto.Height,
                Rotation = dto.Rotation,
                FillColor = dto.FillColor,
                Opacity = dto.Opacity,
                CornerRadius = dto.CornerRadius,
                BorderWidth = dto.BorderWidth,
                BorderColor = dto.BorderColor ?? "",
                TextContent = dto.TextContent ?? "",
                FontSize = dto.FontSize,
                FontFamily = dto.FontFamily ?? "",
                FontStyle = dto.FontStyle,
                Italic = dto.Italic,
                TextColor = dto.TextColor ?? "",
                TextAlign = dto.TextAlign,
                LineHeight = dto.LineHeight,
                ObjectFit = dto.ObjectFit,
                ImageCloudId = dto.ImageCloudId,
                VideoCloudId = dto.VideoCloudId,
                ShadowX = dto.ShadowX,
                ShadowY = dto.ShadowY,
                ShadowBlur = dto.ShadowBlur,
                ShadowColor = dto.ShadowColor ?? "",
                Filter = dto.Filter ?? "none",
                GroupId = dto.GroupId,
                GroupName = dto.GroupName,
                PoseIndex = dto.PoseIndex,
                AspectRatio = dto.AspectRatio ?? "",
                SelectedLeadAnswerNumber = dto.SelectedLeadAnswerNumber,
                ChromeKeyColor = dto.ChromeKeyColor,
                ChromeKeyThreshold = dto.ChromeKeyThreshold,
                ImageAlignment = dto.ImageAlignment,
                ClearBackground = dto.ClearBackground,
                LayerSettingsJson = dto.LayerSettingsJson,
                SourceLayerId = LayerLinkSettings.ReadSourceLayerId(dto.LayerSettingsJson)
            };
        }
    }
}
