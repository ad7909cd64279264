namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>Options of the new-event wizard; a product registers its own instance.</summary>
public class EventWizardOptions
{
    /// <summary>Settings key of the subtitle shown while no event exists yet.</summary>
    public string WelcomeSubtitleTextKey { get; init; } = "WelcomeNoEventsSubtitle";

    /// <summary>Whether the wizard offers copying the settings of an existing event.</summary>
    public bool AllowCopyFromExistingEvent { get; init; } = true;

    /// <summary>
    /// Sets the event types of the very first event; null leaves the wizard's own selection.
    /// </summary>
    public Action<EventTypeSelection>? ApplyFirstEventTypeDefaults { get; init; }
}
