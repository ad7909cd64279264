// Stands in for CommunityToolkit.Maui.Storage.FolderPickerResult of the .NET MAUI Community Toolkit: the picked
// folder, or the exception that stopped the pick.
using CommunityToolkit.Maui.Core.Primitives;

namespace CommunityToolkit.Maui.Storage;

public record FolderPickerResult(Folder? Folder, Exception? Exception)
{
    public bool IsSuccessful => Exception is null;
}
