// Stands in for CommunityToolkit.Maui.Core.Primitives.Folder of the .NET MAUI Community Toolkit: a folder that a
// folder picker returns.
namespace CommunityToolkit.Maui.Core.Primitives;

public record Folder(string Path, string Name);
