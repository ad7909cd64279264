// Stands in for CommunityToolkit.Maui.Storage.FolderPicker of the .NET MAUI Community Toolkit. No dialog host
// exists here, so the pick returns the folder the dialog opens on, the user's Documents folder
// (StandInFolders.Documents), created when missing.
using CommunityToolkit.Maui.Core.Primitives;

namespace CommunityToolkit.Maui.Storage;

public sealed class FolderPicker : IFolderPicker
{
    static readonly Lazy<IFolderPicker> defaultImplementation = new(() => new FolderPicker());

    public static IFolderPicker Default => defaultImplementation.Value;

    public Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var folder = StandInFolders.Documents();
            Directory.CreateDirectory(folder);
            return Task.FromResult(new FolderPickerResult(new Folder(folder, Path.GetFileName(folder)), null));
        }
        catch (Exception ex)
        {
            return Task.FromResult(new FolderPickerResult(null, ex));
        }
    }
}
