// Stands in for CommunityToolkit.Maui.Storage.IFolderPicker of the .NET MAUI Community Toolkit: lets the user
// pick a folder.
namespace CommunityToolkit.Maui.Storage;

public interface IFolderPicker
{
    Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default);
}
