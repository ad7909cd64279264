namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A tab of the screen design page, registered as a singleton by this or another library. The page
/// lists the registered tabs by <see cref="Order"/> and renders <see cref="ComponentType"/> for the
/// active one.
/// </summary>
public sealed class ScreenSettingsTabInfo
{
    /// <summary>Tab id, compared with the page's active tab.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>Localization key of the tab label.</summary>
    public string LabelKey { get; set; } = string.Empty;

    /// <summary>Resource set the label is read from; empty reads the "Settings" set.</summary>
    public string Resource { get; set; } = string.Empty;

    /// <summary>Position among the tabs, lowest first.</summary>
    public int Order { get; set; }

    /// <summary>Blazor component shown while the tab is active.</summary>
    public Type? ComponentType { get; set; }

    /// <summary>Parameters handed to <see cref="ComponentType"/>; null hands none.</summary>
    public IDictionary<string, object?>? Parameters { get; set; }

    /// <summary><see cref="Parameters"/>, or an empty set when none were given.</summary>
    public IDictionary<string, object?> DynamicParameters => Parameters ?? new Dictionary<string, object?>();
}
