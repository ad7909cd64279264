namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// The capture-modes section of the session settings, registered as a singleton by the capture
/// library; the session settings page renders <see cref="ComponentType"/> for it.
/// </summary>
public sealed class CaptureModesSectionInfo
{
    /// <summary>Blazor component that renders the section.</summary>
    public Type? ComponentType { get; set; }
}
