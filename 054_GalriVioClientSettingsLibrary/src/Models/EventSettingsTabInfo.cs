namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// An extra tab of the event settings page, registered as a singleton by another library
/// (camera, output, event mode). The page lists the registered tabs by <see cref="Order"/> between
/// its own Main and Kiosk tabs and renders <see cref="ComponentType"/> for the active one. Tabs with
/// <see cref="ShowInGuidedSetup"/> also become steps of the guided event setup.
/// </summary>
public sealed class EventSettingsTabInfo
{
    /// <summary>Tab id, compared with the page's active tab and the "tab" query.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>Localization key of the tab label.</summary>
    public string LabelKey { get; set; } = string.Empty;

    /// <summary>Resource set the label is read from; empty reads the "Settings" set.</summary>
    public string Resource { get; set; } = string.Empty;

    /// <summary>Position among the extra tabs, lowest first.</summary>
    public int Order { get; set; }

    /// <summary>Blazor component shown while the tab is active.</summary>
    public Type? ComponentType { get; set; }

    /// <summary>Parameters handed to <see cref="ComponentType"/>; null hands none.</summary>
    public IDictionary<string, object?>? Parameters { get; set; }

    /// <summary><see cref="Parameters"/>, or an empty set when none were given.</summary>
    public IDictionary<string, object?> DynamicParameters => Parameters ?? new Dictionary<string, object?>();

    /// <summary>Whether the guided event setup shows this tab as one of its steps.</summary>
    public bool ShowInGuidedSetup { get; set; }

    /// <summary>Title key of the guided step; null uses <see cref="LabelKey"/>.</summary>
    public string? GuidedTitleKey { get; set; }

    /// <summary>Description key of the guided step; null shows none.</summary>
    public string? GuidedDescKey { get; set; }

    /// <summary>
    /// Tells the guided setup whether the tab's device is ready, and the name it shows for it.
    /// Null when the tab has nothing to check.
    /// </summary>
    public Func<(bool Ready, string? Name)>? ReadinessProbe { get; set; }
}
