using System.Reflection;

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Singleton handed to the settings app's Blazor router. Libraries with routable pages add their
/// assembly to <see cref="AdditionalAssemblies"/> (AddXxxRoutes) so the router finds those pages.
/// </summary>
public sealed class BlazorRoutingConfiguration
{
    public List<Assembly> AdditionalAssemblies { get; } = new();
}
