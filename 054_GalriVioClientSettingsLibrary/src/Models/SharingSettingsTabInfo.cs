namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// An extra tab of the sharing settings page, registered as a singleton by a sharing library
/// (e-mail, SMS). The page lists the registered tabs by <see cref="Order"/> and renders
/// <see cref="ComponentType"/> for the active one.
/// </summary>
public sealed class SharingSettingsTabInfo
{
    /// <summary>Tab id, compared with the page's active tab.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>Localization key of the tab label.</summary>
    public string LabelKey { get; set; } = string.Empty;

    /// <summary>Resource set the label is read from; empty reads the "Settings" set.</summary>
    public string Resource { get; set; } = string.Empty;

    /// <summary>Position among the extra tabs, lowest first.</summary>
    public int Order { get; set; }

    /// <summary>Blazor component shown while the tab is active.</summary>
    public Type? ComponentType { get; set; }

    /// <summary>Parameters handed to <see cref="ComponentType"/> when it is rendered.</summary>
    public Dictionary<string, object> DynamicParameters { get; set; } = new();
}
