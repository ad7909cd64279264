namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>Part of the setup tour a step belongs to.</summary>
public enum OnboardingPhase
{
    /// <summary>Before the first event exists: language, welcome, creating the event.</summary>
    CreateEvent,
    /// <summary>Setting up the created event: template, camera, screens, session.</summary>
    Configure
}
