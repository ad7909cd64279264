namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// An extra section of the session survey tab, registered as a singleton by another library. The
/// tab renders the registered sections by <see cref="Order"/> below its own.
/// </summary>
public sealed class SessionSurveySectionInfo
{
    /// <summary>Position among the extra sections, lowest first.</summary>
    public int Order { get; set; }

    /// <summary>Blazor component that renders the section.</summary>
    public Type? ComponentType { get; set; }
}
