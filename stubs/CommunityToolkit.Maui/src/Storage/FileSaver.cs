// Stands in for CommunityToolkit.Maui.Storage.FileSaver of the .NET MAUI Community Toolkit. The toolkit shows a
// save dialog opening on the Documents library; here no dialog host exists, so the file is written into that
// folder (StandInFolders.Documents) with the plain .NET file APIs. Where the dialog would ask before replacing a
// file, the stand-in keeps the existing one and numbers the new name: "a.jpg" becomes "a (1).jpg".
namespace CommunityToolkit.Maui.Storage;

public sealed class FileSaver : IFileSaver
{
    static readonly Lazy<IFileSaver> defaultImplementation = new(() => new FileSaver());

    public static IFileSaver Default => defaultImplementation.Value;

    public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
    {
        // As in the toolkit, a failure comes back in the result rather than being thrown.
        string? path = null;
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var folder = StandInFolders.Documents();
            Directory.CreateDirectory(folder);
            path = StandInFolders.FreeFileName(folder, Path.GetFileName(fileName));

            await using (var file = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                await stream.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
            }

            return new FileSaverResult(path, null);
        }
        catch (Exception ex)
        {
            // A half-written file is not left behind.
            if (path is not null)
            {
                try { File.Delete(path); } catch { }
            }

            return new FileSaverResult(null, ex);
        }
    }
}
