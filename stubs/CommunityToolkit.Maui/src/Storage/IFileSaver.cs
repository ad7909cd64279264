// Stands in for CommunityToolkit.Maui.Storage.IFileSaver of the .NET MAUI Community Toolkit: saves a stream to a
// file whose place the user chooses.
namespace CommunityToolkit.Maui.Storage;

public interface IFileSaver
{
    Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
}
