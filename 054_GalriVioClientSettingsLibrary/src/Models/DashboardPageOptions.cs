namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// What the settings dashboard shows and which text keys its banners use; a product registers its
/// own instance to change them.
/// </summary>
public class DashboardPageOptions
{
    /// <summary>Settings key of the trial banner's second line.</summary>
    public string TrialBannerSubTextKey { get; init; } = "TrialBannerSub";

    /// <summary>Settings key of the update banner's second line.</summary>
    public string UpdateBannerSubTextKey { get; init; } = "UpdateBannerSub";

    /// <summary>Whether the dashboard loads and shows the tutorial videos.</summary>
    public bool ShowLearnVideos { get; init; } = true;

    /// <summary>
    /// Whether the dashboard has promotional sections; only then can white labeling hide them.
    /// </summary>
    public bool HasPromoSections { get; init; } = true;
}
