namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A way of leaving the settings screen to run the booth (the booth itself, the pause screen …),
/// registered as a singleton. The settings shell lists the registered modes by <see cref="Order"/>.
/// </summary>
public sealed class RunModeInfo
{
    public string Id { get; set; } = string.Empty;

    /// <summary>Localization key of the mode's title.</summary>
    public string TitleKey { get; set; } = string.Empty;

    /// <summary>Localization key of the mode's description.</summary>
    public string DescriptionKey { get; set; } = string.Empty;

    /// <summary>Resource set the texts are read from; empty reads the "Settings" set.</summary>
    public string Resource { get; set; } = string.Empty;

    /// <summary>CSS class giving the mode's accent colour.</summary>
    public string AccentClass { get; set; } = string.Empty;

    /// <summary>Inline SVG icon.</summary>
    public string IconSvg { get; set; } = string.Empty;

    public int Order { get; set; }

    /// <summary>Starts the mode; null starts the booth application.</summary>
    public Func<Task>? Action { get; set; }
}
