/*
 * Keeps a template on the client, including its canvas size, background, layers, cover media,
 * price overrides and print options. It maps the template to and from TemplateDto for
 * MediaTransformerEntityBase: GetDtoModel builds the outgoing DTO and UpdateCurrentParameters
 * applies a pulled one. ComputeContentHash extends the base hash with the layers, background and
 * output size. Layers holds only types TemplateLayerCatalog recognizes; other layers are kept as
 * raw DTOs in UnrecognizedLayers so they survive a pull and the next push. Read-only properties
 * derive capture counts, server needs and object-fit defaults from the layer list.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalriVio.Client.TemplateManagementLibrary.Models.Entities
{
    public class TemplateLocalEntity : MediaTransformerEntityBase<TemplateDto>
    {
        [TrackedContent]
        public string Name { get; set; } = "";

        [TrackedContent]
        public TemplateType TemplateType { get; set; } = TemplateType.Photo;

        /// <summary>
        /// While the entity is marked NotReadyToUse and has StagingSettings, the staged template
        /// type takes precedence over TemplateType.
        /// </summary>
        [JsonIgnore]
        public TemplateType EffectiveTemplateType => (this.NotReadyToUse && this.StagingSettings != null) ? this.StagingSettings.TemplateType : TemplateType;

        public TemplateSize OutputSize { get; set; } = TemplateSize.Size6x4;
        public int CanvasWidth => OutputSize.Width;
        public int CanvasHeight => OutputSize.Height;
        public ColorSettingEntry BackgroundColor { get; set; } = new ColorSettingEntry { Color1 = "#FFFFFF", Color2 = "#FFFFFF", FillType = ColorFillType.Solid, GradientType = ColorGradientType.Linear };
        public List<BlazorTemplateLayer> Layers { get; set; } = [];
        /// <summary>
        /// Raw DTOs for layer types the catalog doesn't know are never turned into
        /// BlazorTemplateLayer objects. GetDtoModel appends them after the recognized layers, so
        /// their position relative to those layers is not kept.
        /// </summary>
        public List<TemplateLayerDto> UnrecognizedLayers { get; set; } = [];
        public int CoverImageLocalId { get; set; } = 0;

        [TrackedContent]
        public string? CoverImageCloudId { get; set; } = null;
        public int LoadedCoverImageLocalId { get; set; } = 0;

        [TrackedContent]
        public string? LoadedCoverImageCloudId { get; set; } = null;

        [TrackedContent]
        public MediaType CoverMediaType { get; set; } = MediaType.Image;

        [JsonIgnore]
        public bool IsCoverVideo => CoverMediaType == MediaType.Video;
        public string? CoverRenderFingerprint { get; set; } = null;

        [TrackedContent]
        public bool OverrideSessionPriceActive { get; set; } = false;

        [TrackedContent]
        public double? OverrideSessionPrice { get; set; } = 0;

        [TrackedContent]
        public bool OverridePrintPriceActive { get; set; } = false;

        [TrackedContent]
        public double? OverridePrintPrice { get; set; } = 0;
        /// <summary>
        /// A positive LoadedCoverImageLocalId means a custom cover image has been loaded. Zero or
        /// less falls back to the latest render.
        /// </summary>
        public CoverImageOptionType SelectedCoverImageOptionType => LoadedCoverImageLocalId > 0 ? CoverImageOptionType.CustomImage : CoverImageOptionType.LatestRender;
        public double AspectRatio { get; set; } = 0;

        [TrackedContent]
        public bool Favorite { get; set; } = false;

        [TrackedContent]
        public bool IsDefault { get; set; } = false;

        [TrackedContent]
        public bool Use2InchCut { get; set; } = false;

        [TrackedContent]
        public bool CombineTwoUpToFourBySix { get; set; } = false;

        [TrackedContent]
        public bool PrintTwoAtOnce { get; set; } = false;
        [TrackedContent]
        public bool SeparateAiEffectPerLayer { get; set; } = false;
        public bool IsEventWizardGenerated { get; set; } = false;
        public string? WizardSignature { get; set; } = null;
        public DateTime? UserModifiedAt { get; set; }

        public static bool IsCaptureFamilyLayer(string type)
            => TemplateLayerCatalog.UsesCapture(type);

        /// <summary>
        /// For a template the user has never modified, a capture-family layer set to Contain is
        /// drawn with Fill instead. Once UserModifiedAt is set, or for any other layer type or
        /// mode, the layer's own ObjectFit is used.
        /// </summary>
        public MediaDisplayMode ResolveLayerObjectFit(BlazorTemplateLayer layer)
            => (!this.UserModifiedAt.HasValue && layer.ObjectFit == MediaDisplayMode.Contain && IsCaptureFamilyLayer(layer.LayerType))
                ? MediaDisplayMode.Fill
                : layer.ObjectFit;

        /// <summary>
        /// True only while a wizard-generated or default template has no UserModifiedAt timestamp.
        /// </summary>
        [JsonIgnore]
        public bool IsPristine => (this.IsEventWizardGenerated || this.IsDefault) && !this.UserModifiedAt.HasValue;

        [JsonIgnore]
        public int RequestedCaptureCount => ComputeRequestedCaptureCount(Layers);

        /// <summary>
        /// Takes the highest pose among capture layers as the number of captures needed, treating
        /// PoseIndex 0 as pose 1. For capture layers with PoseIndex 0, 2 and 3, the values become
        /// 1, 2 and 3, and the result is 3. With no capture layers, DefaultIfEmpty yields 0, and an
        /// empty list returns 0 early.
        /// </summary>
        public static int ComputeRequestedCaptureCount(IReadOnlyList<BlazorTemplateLayer> layers)
        {
            if (layers.Count == 0)
                return 0;

            return layers
                .Where(l => TemplateLayerCatalog.UsesCapture(l.LayerType))
                .Select(l => Math.Max(1, l.PoseIndex))
                .DefaultIfEmpty(0)
                .Max();
        }

        // ServerRequired turu olan (ai_generate) bir katmani varsa template server cagrisi ister.
        [JsonIgnore]
        public bool IsRequiredCredits
            => Layers.Exists(l => TemplateLayerCatalog.RequiresServer(l.LayerType));

        /// <summary>
        /// Internet need is defined as exactly the credit need, so both flags turn on together when
        /// any layer's type requires the server.
        /// </summary>
        [JsonIgnore]
        public bool IsRequiredInternet => IsRequiredCredits;

        public TemplateLocalEntity() : base()
        {
            this.GeneratedTime = DateTime.UtcNow;
            this.UpdatedTime = DateTime.UtcNow;
            this.Deleted = false;
        }

        /// <summary>
        /// Takes only Name from the DTO. Every other field keeps its default until
        /// UpdateCurrentParameters runs.
        /// </summary>
        public TemplateLocalEntity(TemplateDto templateDto)
        {
            this.Name = templateDto.Name;
            this.GeneratedTime = DateTime.UtcNow;
            this.UpdatedTime = DateTime.UtcNow;
            this.Deleted = false;
        }

        // RowVersion, LocalVersionIndex, UserId, ParentUserId, PortalId, ProductId, MarketingMessageId backend-only; client DTO mapping'ine girmiyor.
        public override TemplateDto? GetDtoModel()
        {
            _ = this.BackgroundColor;

            // Recognized layers are converted through ToDto, and the raw unrecognized ones follow
            // them; null lists are treated as empty. Local media ids are not part of the DTO.
            // CoverImageCloudId becomes "" when null, while LoadedCoverImageCloudId stays null.
            // The version and update time come from ActiveServerVersion and UpdatedTime.
            var dto= new TemplateDto
            {
                CloudId = this.CloudId,
                Name = this.Name ?? "",
                TemplateType = this.TemplateType,
                OutputSize = this.OutputSize,
                BackgroundColor = this.BackgroundColor,
                Layers = ((this.Layers ?? []).Select(l => l.ToDto())
                    .Where(d => d != null)
                    .Concat(this.UnrecognizedLayers ?? [])).ToList(),
                CoverImageCloudId = this.CoverImageCloudId ?? "",
                LoadedCoverImageCloudId = this.LoadedCoverImageCloudId,
                CoverMediaType = this.CoverMediaType,
                AspectRatio = this.AspectRatio,
                OverrideSessionPriceActive = this.OverrideSessionPriceActive,
                OverrideSessionPrice = this.OverrideSessionPrice,
                OverridePrintPriceActive = this.OverridePrintPriceActive,
                OverridePrintPrice = this.OverridePrintPrice,
                Favorite = this.Favorite,
                FavoritedTime = this.FavoritedTime,
                IsDefault = this.IsDefault,
                Use2InchCut = this.Use2InchCut,
                CombineTwoUpToFourBySix = this.CombineTwoUpToFourBySix,
                PrintTwoAtOnce = this.PrintTwoAtOnce,
                SeparateAiEffectPerLayer = this.SeparateAiEffectPerLayer,
                IsEventWizardGenerated = this.IsEventWizardGenerated,
                WizardSignature = this.WizardSignature,
                UserModifiedAt = this.UserModifiedAt,
                IsDeleted = this.Deleted,
                VersionNumber = this.ActiveServerVersion,
                UpdatedAtUtc = this.UpdatedTime,
            };

            return dto;
        }

        /// <summary>
        /// Joins four parts with "|": the base hash, the JSON of Layers, the JSON of
        /// BackgroundColor, and a "Type:WidthxHeight" text for OutputSize. The layer JSON follows
        /// the layer's JSON attributes, so CaptureIndex is left out and null link fields are
        /// omitted. Every other layer property, local media ids included, changes the hash.
        /// UnrecognizedLayers does not enter it.
        /// </summary>
        public override string ComputeContentHash()
        {
            string baseHash = base.ComputeContentHash() ?? string.Empty;
            string layersHash = JsonSerializer.Serialize(Layers ?? []);
            string bgHash = JsonSerializer.Serialize(BackgroundColor);
            string outputSizeHash = $"{OutputSize?.Type}:{OutputSize?.Width}x{OutputSize?.Height}";
            return string.Join("|", baseHash, layersHash, bgHash, outputSizeHash);
        }

        public override void UpdateCurrentParameters(TemplateDto dtoModel)
        {
            if (dtoModel == null) return;

            _ = dtoModel.BackgroundColor;

            base.CloudId = dtoModel.CloudId;
            Name = dtoModel.Name ?? "";
            TemplateType = dtoModel.TemplateType;
            OutputSize = dtoModel.OutputSize;
            BackgroundColor = dtoModel.BackgroundColor;
            CoverImageCloudId = dtoModel.CoverImageCloudId;
            LoadedCoverImageCloudId = dtoModel.LoadedCoverImageCloudId;
            CoverMediaType = dtoModel.CoverMediaType;
            OverrideSessionPriceActive = dtoModel.OverrideSessionPriceActive;
            OverrideSessionPrice = dtoModel.OverrideSessionPrice;
            OverridePrintPriceActive = dtoModel.OverridePrintPriceActive;
            OverridePrintPrice = dtoModel.OverridePrintPrice;
            AspectRatio = dtoModel.AspectRatio;
            Favorite = dtoModel.Favorite;
            FavoritedTime = dtoModel.FavoritedTime;
            IsDefault = dtoModel.IsDefault;
            IsEditor = dtoModel.IsEditor;
            Use2InchCut = dtoModel.Use2InchCut;
            CombineTwoUpToFourBySix = dtoModel.CombineTwoUpToFourBySix;
            PrintTwoAtOnce = dtoModel.PrintTwoAtOnce;
            SeparateAiEffectPerLayer = dtoModel.SeparateAiEffectPerLayer;
            // OwnerUserId comes from the DTO's UserId. IsEditor is pulled here although
            // GetDtoModel does not send it back.
            OwnerUserId = dtoModel.UserId;
            IsEventWizardGenerated = dtoModel.IsEventWizardGenerated;
            WizardSignature = dtoModel.WizardSignature;
            UserModifiedAt = dtoModel.UserModifiedAt;
            Deleted = dtoModel.IsDeleted;

            // Mevcut local layer.SourceLayerId dolu, pull null ise koru: ayni layer Id uzerinden carry edilir.
            var preservedSourceLayerIds = new Dictionary<string, string>();
            // This map must be filled before Layers is replaced below, because the old layers are
            // the only place the local SourceLayerId survives.
            foreach (var layer in Layers ?? [])
            {
                if (layer != null && !string.IsNullOrEmpty(layer.Id) && !string.IsNullOrEmpty(layer.SourceLayerId))
                    preservedSourceLayerIds[layer.Id] = layer.SourceLayerId;
            }

            var pulledLayers = dtoModel.Layers ?? [];
            // Recognized layers go through FromDto, which canonicalizes their type keys. Null
            // entries end up in neither list: IsRecognizedLayer is false for null, and the second
            // filter excludes null.
            Layers = pulledLayers.Where(d => BlazorTemplateLayer.IsRecognizedLayer(d))
                                 .Select(BlazorTemplateLayer.FromDto)
                                 .Where(l => l != null)
                                 .ToList();
            UnrecognizedLayers = pulledLayers.Where(d => d != null && !BlazorTemplateLayer.IsRecognizedLayer(d)).ToList();

            if (UnrecognizedLayers.Count > 0)
            {
                // Each unknown type key is logged once, however many layers use it, next to the
                // total count of such layers.
                Trace.WriteLine($"[TPLLAYER] template={this.CloudId} {UnrecognizedLayers.Count} katman taninmayan turde ({string.Join(",", UnrecognizedLayers.Select(d => d.LayerType).Distinct())}) - cizilmiyor, kayitta korunuyor");
            }

            if (preservedSourceLayerIds.Count > 0)
            {
                int carried = 0;
                // A pulled layer keeps any SourceLayerId its own settings JSON carries, and only
                // takes the old value when that is empty. For example, if local layer "a" was
                // linked to "b" and the pulled layer "a" has no link, it ends up linked to "b"
                // again.
                foreach (BlazorTemplateLayer layer in Layers)
                {
                    if (!string.IsNullOrEmpty(layer.Id)
                        && string.IsNullOrEmpty(layer.SourceLayerId)
                        && preservedSourceLayerIds.TryGetValue(layer.Id, out var preserved))
                    {
                        layer.SourceLayerId = preserved;
                        carried++;
                    }
                }
            }

            ActiveServerVersion = dtoModel.VersionNumber;
            // A DTO whose UpdatedAtUtc is still default(DateTime) stamps the entity with the
            // current UTC time instead.
            UpdatedTime = dtoModel.UpdatedAtUtc > default(DateTime) ? dtoModel.UpdatedAtUtc : DateTime.UtcNow;
        }
    }
}
