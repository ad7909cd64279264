/*
 * Stores the application information record in the local database by extending the shared DTO with
 * a local id, promotional image references, the server's info version, timestamps and a deleted
 * flag. Both value constructors copy the DTO members through SetProperties, and AppInfoDTO
 * rebuilds a DTO from the same member list, so the two lists have to change together whenever the
 * DTO gains a member. The copies are plain assignments, so any mutable member object is shared
 * with the source rather than duplicated.
 */
using GalriVio.AppInformationLibrary.Core.Models;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;

namespace GalriVio.Client.AppInformationLibrary.Models.Entities;

public class AppInfoLocalEntity: ApplicationInformationDTO, IDbEntityObject
{
    /// <summary>
    /// Not copied from any DTO, so a freshly built entity starts with 0 here.
    /// </summary>
    public int LocalId { get; set; }
    public List<PromotionalContentImages>? PromotionalContentImages { get; set; }
    /// <summary>
    /// Info version string that the service compares with host reports to decide whether to
    /// refetch; neither constructor sets it.
    /// </summary>
    public string? AppInfoVersion { get; set; }
    /// <summary>
    /// GeneratedTime, UpdatedTime and Deleted are not set by any constructor, so they start at
    /// DateTime.MinValue and false.
    /// </summary>
    public DateTime GeneratedTime { get; set; }
    public DateTime UpdatedTime { get; set; }
    public bool Deleted { get; set; }

    public AppInfoLocalEntity() { }

    public AppInfoLocalEntity(ApplicationInformationDTO app)
    {
        SetProperties(app);
    }

    /// <summary>
    /// The service uses this overload after each successful fetch; the image list is the only value
    /// beyond the DTO copy.
    /// </summary>
    public AppInfoLocalEntity(ApplicationInformationDTO app, List<PromotionalContentImages> promotionalContentImages)
    {
        SetProperties(app);
        PromotionalContentImages = promotionalContentImages;
    }

    /// <summary>
    /// Copies each DTO member one at a time, so a member missing from this list is silently left at
    /// its default in the entity.
    /// </summary>
    private void SetProperties(ApplicationInformationDTO app)
    {
        Name = app.Name;
        DisplayName = app.DisplayName;
        Description = app.Description;
        DownloadLinkLatestVersion = app.DownloadLinkLatestVersion;
        DownloadLinkLatestTesterVersion = app.DownloadLinkLatestTesterVersion;
        InfoLink = app.InfoLink;
        SupportLink = app.SupportLink;
        CreditLink = app.CreditLink;
        ThemeColorHexString = app.ThemeColorHexString;
        AccentColorHexString = app.AccentColorHexString;
        SurfaceColorHexString = app.SurfaceColorHexString;
        PaletteAccentHexString = app.PaletteAccentHexString;
        PaletteSelectedHexString = app.PaletteSelectedHexString;
        PaletteSurfaceHexString = app.PaletteSurfaceHexString;
        AppIconUrl = app.AppIconUrl;
        AppIcon96Url = app.AppIcon96Url;
        AppIcon48Url = app.AppIcon48Url;
        TutorialPlaylistId = app.TutorialPlaylistId;
        TutorialHiddenVideoIds = app.TutorialHiddenVideoIds;
        ProductCards = app.ProductCards;
        LatestVersion = app.LatestVersion;
        LatestTesterVersion = app.LatestTesterVersion;
        AppDefaultSettings = app.AppDefaultSettings;
        PromotionalContents = app.PromotionalContents;
        MinimumSupportedVersion = app.MinimumSupportedVersion;
    }

    /// <summary>
    /// Computed on every read, so each access returns a new DTO; local-only members such as
    /// LocalId, the image list, AppInfoVersion, the timestamps and Deleted are dropped.
    /// </summary>
    public ApplicationInformationDTO AppInfoDTO =>
        new ApplicationInformationDTO
        {
            Name = Name,
            DisplayName = DisplayName,
            Description = Description,
            DownloadLinkLatestVersion = DownloadLinkLatestVersion,
            DownloadLinkLatestTesterVersion = DownloadLinkLatestTesterVersion,
            InfoLink = InfoLink,
            SupportLink = SupportLink,
            CreditLink = CreditLink,
            ThemeColorHexString = ThemeColorHexString,
            AccentColorHexString = AccentColorHexString,
            SurfaceColorHexString = SurfaceColorHexString,
            PaletteAccentHexString = PaletteAccentHexString,
            PaletteSelectedHexString = PaletteSelectedHexString,
            PaletteSurfaceHexString = PaletteSurfaceHexString,
            AppIconUrl = AppIconUrl,
            AppIcon96Url = AppIcon96Url,
            AppIcon48Url = AppIcon48Url,
            TutorialPlaylistId = TutorialPlaylistId,
            TutorialHiddenVideoIds = TutorialHiddenVideoIds,
            ProductCards = ProductCards,
            LatestVersion = LatestVersion,
            LatestTesterVersion = LatestTesterVersion,
            AppDefaultSettings = AppDefaultSettings,
            PromotionalContents = PromotionalContents,
            MinimumSupportedVersion = MinimumSupportedVersion,
        };
}
