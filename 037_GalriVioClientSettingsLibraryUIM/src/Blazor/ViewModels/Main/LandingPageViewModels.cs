/*
 * Plain data holders for the landing page: product cards with optional localization keys, videos
 * identified by a video id, and changelog notes grouped under a version string.
 */
namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main;

public class ProductItem
{
    public string Title { get; set; } = "";
    /// <summary>Resource key for localized display.</summary>
    public string? TitleTextKey { get; set; }
    public string Description { get; set; } = "";
    public string? DescriptionTextKey { get; set; }
    public string ImageUrl { get; set; } = "";
    public string DiscoverUrl { get; set; } = "";
    public string TrialUrl { get; set; } = "";
}

public class VideoItem
{
    public string Title { get; set; } = "";
    public string VideoId { get; set; } = "";
    /// <summary>
    /// Both URLs are rebuilt from VideoId on every read, so setting VideoId alone updates the
    /// thumbnail and watch links.
    /// </summary>
    public string ThumbnailUrl => $"https://img.youtube.com/vi/{VideoId}/mqdefault.jpg";
    public string VideoUrl => $"https://www.youtube.com/watch?v={VideoId}";
}

public class ChangelogItem
{
    /// <summary>
    /// New notes carry the "improve" tag class until one is assigned.
    /// </summary>
    public string TagClass { get; set; } = "improve";
    public string TagLabel { get; set; } = "";
    public string Text { get; set; } = "";
}

public class ChangelogVersionGroup
{
    public string Version { get; set; } = "";
    public string? Description { get; set; }
    public List<ChangelogItem> Notes { get; set; } = new();
}
