namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Options of the guided event setup: whether it is offered, and the text keys a product sets.
/// </summary>
public class EventSetupOptions
{
    /// <summary>Whether the events page offers the guided setup.</summary>
    public bool ShowGuidedSetup { get; init; } = true;

    /// <summary>Settings key of the final step's main button.</summary>
    public string PrimaryActionTextKey { get; init; } = "StartBooth";

    /// <summary>Settings key of the "customize more" text.</summary>
    public string CustomizeBodyTextKey { get; init; } = "ReadyCustomizeBody";
}
