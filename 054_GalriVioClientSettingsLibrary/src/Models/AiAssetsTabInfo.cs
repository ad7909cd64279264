namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A tab of the AI assets settings page, registered as a singleton by each AI library (effects,
/// face swap, video to AI video). The page lists the registered tabs by <see cref="Order"/> and
/// renders <see cref="ComponentType"/> for the active one.
/// </summary>
public sealed class AiAssetsTabInfo
{
    /// <summary>Tab id, compared with the page's active tab.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>Localization key of the tab label.</summary>
    public string LabelKey { get; set; } = string.Empty;

    /// <summary>Localization key of the text describing the tab.</summary>
    public string DescriptionKey { get; set; } = string.Empty;

    /// <summary>Position among the tabs, lowest first.</summary>
    public int Order { get; set; }

    /// <summary>Blazor component shown while the tab is active.</summary>
    public Type? ComponentType { get; set; }
}
