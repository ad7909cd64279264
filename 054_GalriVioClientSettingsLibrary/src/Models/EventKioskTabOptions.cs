namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>Options of the kiosk tab of the event settings; a product registers its own instance.</summary>
public class EventKioskTabOptions
{
    /// <summary>Whether the tab shows the event credit limit.</summary>
    public bool ShowEventCreditLimit { get; init; } = true;

    /// <summary>Key of the run-on-startup description ("{0}" is the OS name).</summary>
    public string RunOnStartupDescTextKey { get; init; } = "RunOnStartupSubtitleGeneric";

    /// <summary>Key of the sync-while-running description.</summary>
    public string SyncChangesDescTextKey { get; init; } = "SyncChangesWhileRunningDescGeneric";

    /// <summary>Key of the touch-to-start description.</summary>
    public string TouchToStartDescTextKey { get; init; } = "TouchToStartDescGeneric";

    /// <summary>Resource set the keys are read from; null reads the "Settings" set.</summary>
    public string? TextResource { get; init; }
}
