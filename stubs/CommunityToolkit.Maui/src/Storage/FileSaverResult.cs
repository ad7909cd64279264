// Stands in for CommunityToolkit.Maui.Storage.FileSaverResult of the .NET MAUI Community Toolkit: the saved
// file's path, or the exception that stopped the save.
namespace CommunityToolkit.Maui.Storage;

public record FileSaverResult(string? FilePath, Exception? Exception);
