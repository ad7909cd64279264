/*
 * Data shape for one template: identity, output size, layers, cover image, print and price
 * options, and sync metadata. Most members are plain settable properties. CanvasWidth,
 * CanvasHeight and SelectedCoverImageOptionType are computed on each read from OutputSize and
 * LoadedCoverImageCloudId, so they follow any later change to those.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Interfaces;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;
using System.Collections.Generic;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Dto
{
    public class TemplateDto : IVersionControlDtoModel
    {
        public string CloudId { get; set; }
        public string Name { get; set; }
        public TemplateType TemplateType { get; set; }

        // Çıktı boyutu (örn. 5x7 -> 1500x2100)
        public TemplateSize OutputSize { get; set; } = TemplateSize.Size4x6;
        /// <summary>
        /// Starts as an empty list so layers can be added without a null check.
        /// </summary>
        public List<TemplateLayerDto> Layers { get; set; } = new();

        /// <summary>
        /// Reads OutputSize each time, so the default 4x6 size gives 1200 here and 1800 for
        /// CanvasHeight. Assigning null to OutputSize makes both canvas properties throw
        /// NullReferenceException.
        /// </summary>
        public int CanvasWidth => OutputSize.Width;

        public int CanvasHeight => OutputSize.Height;

        public GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry BackgroundColor { get; set; }
        public string CoverImageCloudId { get; set; }
        public string LoadedCoverImageCloudId { get; set; }

        public CoverImageOptionType SelectedCoverImageOptionType
        {
            get
            {
                // Only LoadedCoverImageCloudId decides the option, so a null or empty loaded id
                // reports LatestRender even when CoverImageCloudId has a value.
                if (string.IsNullOrEmpty(LoadedCoverImageCloudId))
                {
                    return CoverImageOptionType.LatestRender;
                }
                else
                {
                    return CoverImageOptionType.CustomImage;
                }
            }
        }

        public MediaType CoverMediaType { get; set; }
        public double AspectRatio { get; set; }
        public bool Favorite { get; set; }

        public DateTime? FavoritedTime { get; set; }
        public bool IsDefault { get; set; }
        public string DefaultId { get; set; }
        /// <summary>
        /// Null by default, unlike Layers, so readers must handle a missing list.
        /// </summary>
        public List<string> AllowedApps { get; set; }
        public bool IsEditor { get; set; }
        public bool Use2InchCut { get; set; }
        public bool CombineTwoUpToFourBySix { get; set; }
        public bool PrintTwoAtOnce { get; set; }
        public bool SeparateAiEffectPerLayer { get; set; }
        public bool OverrideSessionPriceActive { get; set; }
        public bool OverridePrintPriceActive { get; set; }
        /// <summary>
        /// The nullable prices and their Active flags are separate properties, and nothing in this
        /// class ties one to the other.
        /// </summary>
        public double? OverrideSessionPrice { get; set; }
        public double? OverridePrintPrice { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsEventWizardGenerated { get; set; }
        public string WizardSignature { get; set; }
        public DateTime? UserModifiedAt { get; set; }
        public string ServerUpdatedByDeviceUniqueIdentifier { get; set; }
        public string UserId { get; set; }
        public long VersionNumber { get; set; }
        public DateTime UpdatedAtUtc { get; set; }
    }
}
