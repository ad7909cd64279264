/*
 * Carries what the service returns about one application: names, links, theme and palette colors,
 * icon URLs, version strings, default settings, tutorial data, product cards and promotional
 * content. Newtonsoft.Json maps each attributed property to a JSON key with the same name, so
 * renaming a property in C# keeps the wire format.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalriVio.AppInformationLibrary.Core.Models
{
    public class ApplicationInformationDTO
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }
        [JsonProperty("Description")]
        public string Description { get; set; }
        [JsonProperty("DownloadLinkLatestVersion")]
        public string DownloadLinkLatestVersion { get; set; }
        [JsonProperty("DownloadLinkLatestTesterVersion")]
        public string DownloadLinkLatestTesterVersion { get; set; }
        [JsonProperty("InfoLink")]
        public string InfoLink { get; set; }
        [JsonProperty("SupportLink")]
        public string SupportLink { get; set; }
        [JsonProperty("CreditLink")]
        public string CreditLink { get; set; }
        [JsonProperty("ThemeColorHexString")]
        public string ThemeColorHexString { get; set; }
        [JsonProperty("AccentColorHexString")]
        public string AccentColorHexString { get; set; }
        [JsonProperty("SurfaceColorHexString")]
        public string SurfaceColorHexString { get; set; }
        [JsonProperty("PaletteAccentHexString")]
        public string PaletteAccentHexString { get; set; }
        [JsonProperty("PaletteSelectedHexString")]
        public string PaletteSelectedHexString { get; set; }
        [JsonProperty("PaletteSurfaceHexString")]
        public string PaletteSurfaceHexString { get; set; }
        [JsonProperty("AppIconUrl")]
        public string AppIconUrl { get; set; }
        [JsonProperty("AppIcon96Url")]
        public string AppIcon96Url { get; set; }
        [JsonProperty("AppIcon48Url")]
        public string AppIcon48Url { get; set; }
        /// <summary>
        /// Versions stay plain strings, and nothing here parses or compares them.
        /// </summary>
        [JsonProperty("LatestVersion")]
        public string LatestVersion { get; set; }
        [JsonProperty("LatestTesterVersion")]
        public string LatestTesterVersion { get; set; }
        [JsonProperty("MinimumSupportedVersion")]
        public string MinimumSupportedVersion { get; set; }
        [JsonProperty("AppId")]
        public string AppId { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null when the JSON omits it.
        /// </summary>
        [JsonProperty("AppDefaultSettings")]
        public AppGlobalSettings AppDefaultSettings { get; set; }
        /// <summary>
        /// Nullable, so a missing key stays distinct from an explicit false.
        /// </summary>
        [JsonProperty("CatalogEffectsAvailable")]
        public bool? CatalogEffectsAvailable { get; set; }
        [JsonProperty("TutorialPlaylistId")]
        public string? TutorialPlaylistId { get; set; }
        /// <summary>
        /// Null when the key is absent, which differs from an empty list.
        /// </summary>
        [JsonProperty("TutorialHiddenVideoIds")]
        public List<string>? TutorialHiddenVideoIds { get; set; }
        [JsonProperty("ProductCards")]
        public List<ProductCardDto>? ProductCards { get; set; }
        /// <summary>
        /// Has no JsonProperty attribute, so its JSON name follows the serializer's own naming
        /// settings.
        /// </summary>
        public List<ApplicationPromotionalContentDto>? PromotionalContents { get; set; }
    }
}
